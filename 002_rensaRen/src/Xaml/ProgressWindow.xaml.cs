namespace rensaRen.Xaml
{
    /// <summary>
    /// Окно хода установки обновлений
    /// </summary>
    public partial class ProgressWindow
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}

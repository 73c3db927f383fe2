using System.Windows;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Сообщение о том, что файлы локализации недоступны
    /// </summary>
    public partial class LocalizationProblemMessage
    {
        /// <summary>
        /// Сообщение о том, что файлы локализации недоступны
        /// </summary>
        public LocalizationProblemMessage()
        {
            InitializeComponent();
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

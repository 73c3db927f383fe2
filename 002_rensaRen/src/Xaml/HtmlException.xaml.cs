using System.Windows;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Окно с ошибкой, которую сервер вернул в виде html-страницы
    /// </summary>
    public partial class HtmlException
    {
        /// <summary>
        /// Окно с ошибкой, которую сервер вернул в виде html-страницы
        /// </summary>
        /// <param name="message">Текст html</param>
        public HtmlException(string message)
        {
            InitializeComponent();
            Title = rensaRen.Language.GetItem("AutoUpdater", "h32");
            Loaded += (sender, args) => Browser.NavigateToString(message);
        }

        private void BtOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace rensaRen.Xaml.News
{
    /// <summary>
    /// Всплывающее сообщение о новой записи в группе ВКонтакте
    /// </summary>
    public partial class NewsOnVk
    {
        private readonly string _url;

        /// <summary>
        /// Новая запись в группе ВКонтакте
        /// </summary>
        /// <param name="id">Идентификатор новости</param>
        /// <param name="url">Адрес записи</param>
        public NewsOnVk(string id, string url)
        {
            InitializeComponent();
            TbName.Text = rensaRen.Language.GetItem("AutoUpdater", "msg7");
            _url = url;

            // Запишем в реестр, что новость показана, чтобы больше её не показывать
            NewsOnSite.SetNewsShowed(id);
        }

        private void TbName_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start(_url);
            App.NotifyIcon.CloseBalloon();
        }

        private void BtClose_OnClick(object sender, RoutedEventArgs e)
        {
            App.NotifyIcon.CloseBalloon();
        }
    }
}

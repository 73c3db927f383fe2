using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace rensaRen.Xaml.News
{
    /// <summary>
    /// Всплывающее сообщение о новости на сайте
    /// </summary>
    public partial class NewsOnSite
    {
        private readonly string _url;

        /// <summary>
        /// Новость на сайте
        /// </summary>
        /// <param name="name">Заголовок новости</param>
        /// <param name="id">Идентификатор новости</param>
        /// <param name="url">Адрес новости</param>
        public NewsOnSite(string name, string id, string url)
        {
            InitializeComponent();
            TbName.Text = name;
            _url = url;

            // Запишем в реестр, что новость показана, чтобы больше её не показывать
            SetNewsShowed(id);
        }

        /// <summary>
        /// Отмечает новость показанной: подраздел с её идентификатором в HKCU\LanleTro\News (его читает NewsChecker)
        /// </summary>
        /// <param name="id">Идентификатор новости</param>
        internal static void SetNewsShowed(string id)
        {
            using (Registry.CurrentUser.CreateSubKey(@"LanleTro\News\" + id))
            {
            }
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

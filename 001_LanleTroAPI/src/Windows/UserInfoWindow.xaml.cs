namespace LanleTroAPI.Windows
{
    using LanleTroStyle.Controls;

    /// <summary>Окно учетной записи: авторизация, лицензии, резервные копии настроек (DataContext - UserInfoViewModel)</summary>
    internal partial class UserInfoWindow : LanleTroWindow
    {
        /// <summary>Окно учетной записи</summary>
        public UserInfoWindow()
        {
            InitializeComponent();
            rensaRen.Language.SetLanguageProviderForWindow(this);
        }
    }
}

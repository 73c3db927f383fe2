namespace DrawingExample
{
    using System.Windows;

    /// <summary>
    /// Окно примера: DrawingControl с рисунком и кнопками его команд
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // Окно учётной записи библиотеки
        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {
            // Тексты окна - из файлов перевода (Languages\*.xml), как при запуске программ LanleTro
            if (rensaRen.Language.CurrentLanguageDocument == null && !rensaRen.Language.Initialize())
                return;
            LanleTroAPI.UserInfo.UserInfoService.ShowUserInfo();
        }
    }
}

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

            // Тексты окна учётной записи - из файлов перевода, как при запуске программ LanleTro
            rensaRen.Language.Initialize();
        }

        // Окно учётной записи библиотеки
        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {
            LanleTroAPI.UserInfo.UserInfoService.ShowUserInfo();
        }
    }
}

namespace DrawingExample
{
    using System.Windows;
    using System.Windows.Input;
    using LanleTroAPI.DrawingControl.Geometry;
    using LanleTroAPI.DrawingControl.Interfaces;

    /// <summary>
    /// The example's window: a DrawingControl with a drawing and buttons for its commands
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // The library's account window
        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {
            // Its texts come from the language files (Languages\*.xml), as when the LanleTro programs start
            if (rensaRen.Language.CurrentLanguageDocument == null && !rensaRen.Language.Initialize())
                return;
            LanleTroAPI.UserInfo.UserInfoService.ShowUserInfo();
        }

        // Drag source: a new circle, dropped on the drawing where the mouse button is released
        private void DragCircle_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(IGeometry), new Circle(new Point(), 20)), DragDropEffects.Copy);
        }
    }
}

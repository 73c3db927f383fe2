using System;
using System.Windows;
using LanleTroAPI.UserInfo;
using LanleTroStyle.Controls;
using wellaTix.ViewModels;

namespace wellaTix
{
    /// <summary>
    /// Главное окно конфигуратора
    /// </summary>
    public partial class MainWindow : LanleTroWindow
    {
        private readonly MainViewModel _mainViewModel;

        public MainWindow()
        {
            InitializeComponent();
            rensaRen.Language.SetLanguageProviderForWindow(this);
            _mainViewModel = new MainViewModel();
            DataContext = _mainViewModel;
            ContentRendered += OnContentRendered;
        }

        private async void OnContentRendered(object sender, EventArgs e)
        {
            ContentRendered -= OnContentRendered;
            await InvokeWithIndeterminateProgress(_mainViewModel.InitializeAsync());
        }

        /// <summary>
        /// Окно аккаунта; после восстановления настроек из облака ленты из файла конфигурации записываются в реестр
        /// и данные читаются заново
        /// </summary>
        private async void BtUserInfo_OnClick(object sender, RoutedEventArgs e)
        {
            if (UserInfoService.ShowUserInfo())
            {
                MainViewModel.RestoreCuiFromConfigFile();
                await InvokeWithIndeterminateProgress(_mainViewModel.InitializeAsync());
            }
        }

        /// <summary>
        /// TreeView.SelectedItem can't be bound, so the selection is handed on here
        /// </summary>
        private void CuiTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _mainViewModel.SelectedCuiItem = e.NewValue;
        }
    }
}

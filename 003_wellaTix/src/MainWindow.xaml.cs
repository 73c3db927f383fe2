using System;
using System.Windows;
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
        /// TreeView.SelectedItem can't be bound, so the selection is handed on here
        /// </summary>
        private void CuiTree_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            _mainViewModel.SelectedCuiItem = e.NewValue;
        }
    }
}

/*
 * Holds a stack of functions inside a group and shows an alert when its function count is outside
 * the accepted range. Changes to the function list save the layout, refresh visibility and
 * recompute the alert. Its delete command removes the panel from OwnerGroup.
 */
namespace wellaTix.Models
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Input;
    using LanleTroAPI.Mvvm;
    using ViewModels;

    public class CuiStackedPanel : CuiItem
    {
        #region private fields
        private readonly MainViewModel _mainViewModel;
        public CuiGroup OwnerGroup;
        /// <summary>
        /// Defaults to Visibility.Visible, so a new empty panel shows the alert before any function
        /// is added.
        /// </summary>
        private Visibility _alertVisibility;
        #endregion

        #region Constructor
        public CuiStackedPanel(MainViewModel mainViewModel, CuiGroup ownerGroup)
        {
            _mainViewModel = mainViewModel;
            OwnerGroup = ownerGroup;
            Functions = new ObservableCollection<CuiFunction>();
            Functions.CollectionChanged += Functions_CollectionChanged;

            DeleteCommand = new RelayCommand(Delete);
        }

        private void Functions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _mainViewModel.SaveCuiToRegistry();
            _mainViewModel.ChangeActiveFunctionsVisibility();
            // The alert is hidden only for two or three functions. For example, one or four
            // functions make it visible.
            if (Functions.Count == 2 || Functions.Count == 3)
                AlertVisibility = Visibility.Collapsed;
            else
                AlertVisibility = Visibility.Visible;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Alert
        /// </summary>
        public Visibility AlertVisibility { get => _alertVisibility; set { _alertVisibility = value; OnPropertyChanged("AlertVisibility"); } }

        public ObservableCollection<CuiFunction> Functions { get; set; }
        #endregion

        #region Commands
        public ICommand DeleteCommand { get; set; }
        private void Delete(object o)
        {
            OwnerGroup.RemoveItem(this);
        }

        /// <summary>
        /// Used by CuiFunction.Delete when this panel is the function's owner.
        /// </summary>
        public void RemoveFunction(CuiFunction function)
        {
            Functions.Remove(function);
        }
        #endregion
    }
}

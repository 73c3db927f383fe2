/*
 * Models one command button in a customizable UI tree. It is owned by either a group or a stacked
 * panel through Owner, and it holds its own sub-function list. Size changes and sub-function
 * changes are saved through the shared MainViewModel's SaveCuiToRegistry. The delete command hands
 * removal back to the owner, whose collection handler then runs.
 */
namespace wellaTix.Models
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows.Input;
    using LanleTroAPI.Mvvm;
    using ViewModels;

    public class CuiFunction : CuiItem
    {
        #region private fields
        /// <summary>
        /// Keeps the size permission given to the constructor, so CanChangeSize can be restored
        /// once all sub-functions are gone.
        /// </summary>
        private readonly bool _initCanChangeSize;
        /// <summary>
        /// Expected to be a CuiGroup or a CuiStackedPanel. Delete checks for those two types and
        /// does nothing for any other value.
        /// </summary>
        public object Owner;
        private readonly MainViewModel _mainViewModel;
        private string _lName;
        private string _icon;
        private int _wh;
        private bool _canChangeSize;
        #endregion

        #region Constructor
        public CuiFunction(string name, string lname, object owner, MainViewModel mainViewModel, bool canChangeSize)
        {
            Name = name;
            LName = lname;
            Owner = owner;
            _mainViewModel = mainViewModel;
            CanChangeSize = canChangeSize;
            _initCanChangeSize = canChangeSize;
            SubFunctions = new ObservableCollection<CuiSubFunction>();
            // The handler is subscribed after the collection exists. Every add, remove or replace
            // then saves and recomputes CanChangeSize.
            SubFunctions.CollectionChanged += SubFunctions_CollectionChanged;

            ChangeSizeCommand = new RelayCommand(ChangeSize);
            DeleteCommand = new RelayCommand(Delete);
        }

        private void SubFunctions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _mainViewModel.SaveCuiToRegistry();
            // Example: if built with canChangeSize true, adding one sub-function gives false, and
            // removing the last one gives true again. If built with false, it stays false.
            CanChangeSize = SubFunctions.Count <= 0 && _initCanChangeSize;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Name of function
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Text
        /// </summary>
        public string LName { get => _lName; set { _lName = value; OnPropertyChanged("LName"); } }
        public string BigIconUrl { get; set; }
        public string SmallIconUrl { get; set; }

        /// <summary>
        /// Icon
        /// </summary>
        public string Icon { get => _icon; set { _icon = value; OnPropertyChanged("Icon"); } }

        /// <summary>
        /// 16 or 32
        /// </summary>
        public int WH { get => _wh; set { _wh = value; OnPropertyChanged("WH"); if (value == 16) Icon = SmallIconUrl; if (value == 32) Icon = BigIconUrl; _mainViewModel.SaveCuiToRegistry(); } }

        /// <summary>
        /// Can change size
        /// </summary>
        public bool CanChangeSize { get => _canChangeSize; private set { _canChangeSize = value; OnPropertyChanged("CanChangeSize"); } }

        /// <summary>
        /// Subfunctions collection
        /// </summary>
        public ObservableCollection<CuiSubFunction> SubFunctions { get; set; }
        #endregion

        #region Commands
        public ICommand ChangeSizeCommand { get; set; }
        private void ChangeSize(object o)
        {
            // WH starts at 0, so the first toggle on a new instance takes the else branch and sets
            // 16. The WH setter also picks the matching icon and saves, so each toggle is
            // persisted.
            if (WH == 16)
            {
                Icon = BigIconUrl;
                WH = 32;
            }
            else
            {
                Icon = SmallIconUrl;
                WH = 16;
            }
        }

        public void RemoveSubFunction(CuiSubFunction subFunction)
        {
            SubFunctions.Remove(subFunction);
        }

        public ICommand DeleteCommand { get; set; }
        private void Delete(object o)
        {
            if (Owner is CuiGroup group)
                group.RemoveItem(this);
            else if (Owner is CuiStackedPanel stackedPanel)
                stackedPanel.RemoveFunction(this);
        }
        #endregion
    }
}

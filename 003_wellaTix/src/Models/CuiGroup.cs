/*
 * Represents a named group inside a header that holds functions and stacked panels as CuiItem
 * entries. Any change to Items saves the layout and refreshes active-function visibility through
 * the shared MainViewModel. Deletion is confirmed with the user before the owning header drops the
 * group.
 */
namespace wellaTix.Models
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using LanleTroAPI.Mvvm;
    using LanleTroStyle.Controls.Dialogs;
    using ViewModels;

    public class CuiGroup : VmBase
    {
        #region Fields
        private readonly MainViewModel _mainViewModel;
        public readonly CuiHeader OwnerCuiHeader;
        private string _groupName;
        #endregion
        #region Constructors
        public CuiGroup(string name, MainViewModel mainViewModel, CuiHeader cuiHeader)
        {
            GroupName = name;
            _mainViewModel = mainViewModel;
            OwnerCuiHeader = cuiHeader;
            Items = new ObservableCollection<CuiItem>();
            Items.CollectionChanged += Items_CollectionChanged;

            DeleteGroupCommand = new RelayCommand(DeleteGroup);
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _mainViewModel.SaveCuiToRegistry();
            _mainViewModel.ChangeActiveFunctionsVisibility();
        }
        #endregion

        #region Commands
        public ICommand DeleteGroupCommand { get; set; }
        /// <summary>
        /// Runs as a command handler. The removal happens only after the dialog completes, and the
        /// header's Groups handler then saves.
        /// </summary>
        private async void DeleteGroup(object o)
        {
            // The prompt joins a localized text looked up by key with the quoted group name. Only
            // an Affirmative answer removes the group; any other result leaves it in place.
            var quest = _mainViewModel.QuestionToUserAsync(
                $"{rensaRen.Language.GetItem(App.LangItem, "cui2")} \"{GroupName}\" ?", string.Empty);
            await quest;
            if (quest.Result == MessageDialogResult.Affirmative)
            {
                OwnerCuiHeader.DeleteGroup(this);
            }
        }
        #endregion

        #region Properties
        public string GroupName { get => _groupName; set { _groupName = value; OnPropertyChanged("GroupName"); } }
        public ObservableCollection<CuiItem> Items { get; set; }

        /// <summary>
        /// Called by child Delete commands. Removing raises Items_CollectionChanged, which saves
        /// the change.
        /// </summary>
        public void RemoveItem(CuiItem item)
        {
            Items.Remove(item);
        }
        #endregion
    }
}

/*
 * Top-level named entry of the layout that owns its groups. Adding or removing a group saves the
 * layout and refreshes active-function visibility through MainViewModel. Changes inside a group
 * are handled by that group's own Items handler, not here. DeleteGroup is the removal path used by
 * CuiGroup's confirmed delete command.
 */
namespace wellaTix.Models
{
    using System.Collections.ObjectModel;
    using ViewModels;

    public class CuiHeader
    {
        private readonly MainViewModel _mainViewModel;

        public CuiHeader(string name, MainViewModel mainViewModel)
        {
            Name = name;
            _mainViewModel = mainViewModel;
            Groups = new ObservableCollection<CuiGroup>();
            Groups.CollectionChanged += Groups_CollectionChanged;
        }

        private void Groups_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _mainViewModel.SaveCuiToRegistry();
            _mainViewModel.ChangeActiveFunctionsVisibility();
        }

        /// <summary>
        /// Name in list
        /// </summary>
        public string Name { get; }

        public ObservableCollection<CuiGroup> Groups { get; set; }

        public void DeleteGroup(CuiGroup group)
        {
            Groups.Remove(group);
        }
    }
}

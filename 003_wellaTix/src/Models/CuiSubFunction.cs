/*
 * Models an entry nested under a CuiFunction and keeps a back-reference to that owner. Its delete
 * command asks the owner to remove it. That triggers the owner's collection handler, which saves
 * and recomputes whether the function may change size.
 */
namespace wellaTix.Models
{
    using System.Windows.Input;
    using LanleTroAPI.Mvvm;

    public class CuiSubFunction : VmBase
    {
        #region private fields
        private string _lName;
        /// <summary>
        /// Set once in the constructor, and Delete calls through it.
        /// </summary>
        public readonly CuiFunction OwnerCuiFunction;
        #endregion

        #region Constructor
        public CuiSubFunction(string name, string lname, CuiFunction ownerFunction)
        {
            Name = name;
            LName = lname;
            OwnerCuiFunction = ownerFunction;

            DeleteCommand = new RelayCommand(Delete);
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
        #endregion

        #region Commands

        public ICommand DeleteCommand { get; set; }
        private void Delete(object o)
        {
            OwnerCuiFunction.RemoveSubFunction(this);
        }
        #endregion
    }
}

// Stand-in for the maker's window and dialog library: the buttons of a message dialog.
namespace LanleTroStyle.Controls.Dialogs
{
    /// <summary>
    /// The buttons of a message dialog.
    /// </summary>
    public enum MessageDialogStyle
    {
        /// <summary>Only the affirmative button.</summary>
        Affirmative,

        /// <summary>The affirmative and the negative button.</summary>
        AffirmativeAndNegative
    }
}

// Stand-in for the maker's window and dialog library: the answer of a message dialog.
namespace LanleTroStyle.Controls.Dialogs
{
    /// <summary>
    /// The button the user chose in a message dialog.
    /// </summary>
    public enum MessageDialogResult
    {
        /// <summary>The negative button, or the dialog was closed.</summary>
        Negative,

        /// <summary>The affirmative button.</summary>
        Affirmative
    }
}

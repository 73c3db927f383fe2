// Stand-in for the maker's window and dialog library: the settings of a dialog.
namespace LanleTroStyle.Controls.Dialogs
{
    /// <summary>
    /// The settings of a dialog.
    /// </summary>
    public class MetroDialogSettings
    {
        /// <summary>The text of the negative (cancel) button.</summary>
        public string NegativeButtonText { get; set; } = "Cancel";

        /// <summary>Whether the dialog is animated when shown (the plain windows here are not).</summary>
        public bool AnimateShow { get; set; } = true;

        /// <summary>Whether the dialog is animated when hidden (the plain windows here are not).</summary>
        public bool AnimateHide { get; set; } = true;

        /// <summary>The font size of the dialog's title; NaN keeps the default.</summary>
        public double DialogTitleFontSize { get; set; } = double.NaN;
    }
}

// Stand-in for the maker's window and dialog library: the dialogs of a LanleTroWindow, shown as
// WPF's MessageBox and as a small progress window owned by the window.
using System;
using System.Threading.Tasks;
using System.Windows;

namespace LanleTroStyle.Controls.Dialogs
{
    /// <summary>
    /// Shows dialogs over a <see cref="LanleTroWindow"/>.
    /// </summary>
    public static class DialogManager
    {
        /// <summary>
        /// Shows a message and waits for the user's answer.
        /// </summary>
        /// <param name="window">The window the dialog belongs to</param>
        /// <param name="title">The title of the message (its main text)</param>
        /// <param name="message">The text under the title; may be empty</param>
        /// <param name="style">The buttons shown</param>
        /// <returns>The button chosen; closing the dialog counts as the negative one</returns>
        public static Task<MessageDialogResult> ShowMessageAsync(
            this LanleTroWindow window,
            string title,
            string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative)
        {
            var result = window.Dispatcher.Invoke(() => MessageBox.Show(
                window,
                string.IsNullOrEmpty(message) ? title : title + Environment.NewLine + Environment.NewLine + message,
                window.Title,
                style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.OKCancel : MessageBoxButton.OK));
            return Task.FromResult(result == MessageBoxResult.OK ? MessageDialogResult.Affirmative : MessageDialogResult.Negative);
        }

        /// <summary>
        /// Shows a progress dialog and returns at once with its controller.
        /// </summary>
        /// <param name="window">The window the dialog belongs to</param>
        /// <param name="title">The title of the dialog</param>
        /// <param name="message">The text under the title; may be empty</param>
        /// <param name="isCancelable">Whether the dialog has the cancel button</param>
        /// <param name="settings">The settings of the dialog, or null for the defaults</param>
        public static Task<ProgressDialogController> ShowProgressAsync(
            this LanleTroWindow window,
            string title,
            string message,
            bool isCancelable,
            MetroDialogSettings settings)
        {
            return Task.FromResult(window.Dispatcher.Invoke(() =>
                new ProgressDialogController(window, title, message, isCancelable, settings ?? new MetroDialogSettings())));
        }
    }
}

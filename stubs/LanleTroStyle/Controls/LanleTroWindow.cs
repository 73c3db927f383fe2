// Stand-in for the maker's window and dialog library: the library's window, here a plain WPF
// window that shows an indeterminate progress over its content while a task runs.
using System.Threading.Tasks;
using System.Windows;

namespace LanleTroStyle.Controls
{
    /// <summary>
    /// The window of the library's look.
    /// </summary>
    public class LanleTroWindow : Window
    {
        private static readonly DependencyPropertyKey IsBusyPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsBusy), typeof(bool), typeof(LanleTroWindow), new PropertyMetadata(false));

        /// <summary>Whether a task given to <see cref="InvokeWithIndeterminateProgress"/> is running.</summary>
        public static readonly DependencyProperty IsBusyProperty = IsBusyPropertyKey.DependencyProperty;

        private int _runningTasks;

        static LanleTroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LanleTroWindow), new FrameworkPropertyMetadata(typeof(LanleTroWindow)));
        }

        /// <inheritdoc cref="IsBusyProperty"/>
        public bool IsBusy => (bool)GetValue(IsBusyProperty);

        /// <summary>
        /// Covers the window's content with an indeterminate progress until the task ends; the
        /// task's exception is passed on.
        /// </summary>
        /// <param name="task">The running task</param>
        public async Task InvokeWithIndeterminateProgress(Task task)
        {
            _runningTasks++;
            SetValue(IsBusyPropertyKey, true);
            try
            {
                await task;
            }
            finally
            {
                if (--_runningTasks == 0)
                    SetValue(IsBusyPropertyKey, false);
            }
        }
    }
}

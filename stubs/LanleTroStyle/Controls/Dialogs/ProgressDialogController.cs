// Stand-in for the maker's window and dialog library: a progress dialog, here a small WPF window
// owned by the LanleTroWindow, and the controller its caller drives it with.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LanleTroStyle.Controls.Dialogs
{
    /// <summary>
    /// Drives a progress dialog shown by <see cref="DialogManager.ShowProgressAsync"/>.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly Window _dialog;
        private readonly TextBlock _title;
        private readonly ProgressBar _progressBar;
        private bool _isClosed;

        internal ProgressDialogController(Window owner, string title, string message, bool isCancelable, MetroDialogSettings settings)
        {
            _title = new TextBlock { Text = title, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
            if (!double.IsNaN(settings.DialogTitleFontSize))
                _title.FontSize = settings.DialogTitleFontSize;
            var messageBlock = new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 8, 0, 0),
                Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible
            };
            // indeterminate until the first SetProgress
            _progressBar = new ProgressBar { Height = 8, IsIndeterminate = true, Margin = new Thickness(0, 12, 0, 0) };
            var cancelButton = new Button
            {
                Content = settings.NegativeButtonText,
                MinWidth = 80,
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(0, 12, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Visibility = isCancelable ? Visibility.Visible : Visibility.Collapsed
            };
            cancelButton.Click += (sender, args) =>
            {
                IsCanceled = true;
                cancelButton.IsEnabled = false;
            };

            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(_title);
            panel.Children.Add(messageBlock);
            panel.Children.Add(_progressBar);
            panel.Children.Add(cancelButton);

            _dialog = new Window
            {
                Owner = owner,
                Title = owner.Title,
                Content = panel,
                Width = 400,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };

            // only CloseAsync closes the dialog; the window's close button cancels when cancelling is allowed
            _dialog.Closing += (sender, args) =>
            {
                if (_isClosed)
                    return;
                args.Cancel = true;
                if (isCancelable)
                {
                    IsCanceled = true;
                    cancelButton.IsEnabled = false;
                }
            };
            _dialog.Show();
        }

        /// <summary>The value of an empty progress bar.</summary>
        public double Minimum
        {
            set => Invoke(() => _progressBar.Minimum = value);
        }

        /// <summary>The value of a full progress bar.</summary>
        public double Maximum
        {
            set => Invoke(() => _progressBar.Maximum = value);
        }

        /// <summary>Whether the user has asked to cancel.</summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Changes the title of the dialog.
        /// </summary>
        /// <param name="title">The new title</param>
        public void SetTitle(string title)
        {
            Invoke(() => _title.Text = title);
        }

        /// <summary>
        /// Shows the progress as a value between <see cref="Minimum"/> and <see cref="Maximum"/>.
        /// </summary>
        /// <param name="value">The progress</param>
        public void SetProgress(double value)
        {
            Invoke(() =>
            {
                _progressBar.IsIndeterminate = false;
                return _progressBar.Value = value;
            });
        }

        /// <summary>
        /// Closes the dialog; closing it again does nothing.
        /// </summary>
        public Task CloseAsync()
        {
            Invoke(() =>
            {
                if (!_isClosed)
                {
                    _isClosed = true;
                    _dialog.Close();
                }

                return true;
            });
            return Task.CompletedTask;
        }

        private T Invoke<T>(Func<T> action)
        {
            return _dialog.Dispatcher.Invoke(action);
        }
    }
}

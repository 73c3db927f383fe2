/*
 * Reports an exception in two steps. The exception text and any extra lines are written to trace
 * output. Then, in an interactive session, a modal WPF window shows the message with the full
 * details below it. Show builds the text, ShowWindow picks a thread that can host the window, and
 * CreateWindow builds the window in code, with no XAML.
 */
namespace LanleTroAPI.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>Окно с сообщением об ошибке и ее подробностями</summary>
    public static class ExceptionBox
    {
        /// <summary>Показать ошибку</summary>
        /// <param name="exception">Ошибка</param>
        public static void Show(Exception exception)
        {
            Show(exception, null);
        }

        /// <summary>Показать ошибку с дополнительными сведениями</summary>
        /// <param name="exception">Ошибка</param>
        /// <param name="additionalInfo">Дополнительные сведения (выводятся в подробностях)</param>
        public static void Show(Exception exception, List<string> additionalInfo)
        {
            // exception must not be null, because ToString and Message are read from it directly.
            // The details start with its ToString text, which includes the type, the message and
            // the stack trace. Any extra lines follow after one blank line.
            var details = new StringBuilder();
            details.AppendLine(exception.ToString());
            if (additionalInfo != null)
            {
                details.AppendLine();
                foreach (var line in additionalInfo)
                    details.AppendLine(line);
            }

            // Tracing comes before any window. The error is therefore recorded even when no window
            // is shown, or while the modal dialog is still open.
            Trace.TraceError(details.ToString());

            // Без рабочего стола (служба, запуск без пользователя) окно не показывается, ошибка остается в трассировке
            if (Environment.UserInteractive)
                ShowWindow(exception.Message, details.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowWindow(string message, string details)
        {
            void ShowDialog() => CreateWindow(message, details).ShowDialog();

            // In all three branches the call returns only after the user closes the dialog. With a
            // running WPF application, the dialog goes to its dispatcher thread and Invoke blocks.
            // On an STA thread without one, the dialog runs directly. Otherwise a new STA thread
            // hosts it and Join waits for that thread.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.Invoke(ShowDialog);
            }
            else if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                ShowDialog();
            }
            else
            {
                // Окно WPF можно показать только в STA-потоке
                var thread = new Thread(ShowDialog);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
            }
        }

        private static Window CreateWindow(string message, string details)
        {
            var panel = new DockPanel { Margin = new Thickness(10) };

            // The button is both IsDefault and IsCancel, so Enter and Esc both trigger it.
            var okButton = new Button { Content = "OK", Width = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right };
            // Children dock in the order they are added. The button takes the bottom and the
            // message takes the top. The expander is added last with no dock set, so it fills the
            // space left between them.
            DockPanel.SetDock(okButton, Dock.Bottom);
            panel.Children.Add(okButton);

            var messageText = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 10) };
            DockPanel.SetDock(messageText, Dock.Top);
            panel.Children.Add(messageText);

            var detailsExpander = new Expander
            {
                Header = "Details",
                Margin = new Thickness(0, 0, 0, 10),
                Content = new TextBox
                {
                    Text = details,
                    IsReadOnly = true,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                }
            };
            panel.Children.Add(detailsExpander);

            // Topmost keeps the error window above other windows, including ones that belong to
            // other applications.
            var window = new Window
            {
                Title = "LanleTro",
                Width = 500,
                Height = 350,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true,
                Content = panel
            };
            // The lambda captures the window created just above, so each dialog's OK button closes
            // only its own window.
            okButton.Click += (sender, args) => window.Close();
            return window;
        }
    }
}

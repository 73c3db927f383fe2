// A stand-in for the tray-icon library that is not served here: a WPF element, usable as a XAML
// resource, that shows its icon in the notification area through WinForms' NotifyIcon, with the
// tooltip, balloon tips, a custom balloon in a Popup near the tray and the context menu.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// An icon in the notification area of the taskbar.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>WinForms' NotifyIcon takes at most 63 characters of tooltip.</summary>
        private const int MaxToolTipLength = 63;

        /// <summary>How long a balloon tip is asked to stay (the system may choose otherwise).</summary>
        private const int BalloonTipTimeout = 5000;

        /// <summary>
        /// Raised on a right click before the <see cref="FrameworkElement.ContextMenu"/> opens;
        /// a handler that sets <see cref="RoutedEventArgs.Handled"/> keeps the menu closed.
        /// </summary>
        public static readonly RoutedEvent PreviewTrayContextMenuOpenEvent = EventManager.RegisterRoutedEvent(
            nameof(PreviewTrayContextMenuOpen), RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>
        /// Raised on a double click of the left mouse button on the icon.
        /// </summary>
        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            nameof(TrayMouseDoubleClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>The icon shown in the notification area.</summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(System.Drawing.Icon), typeof(TaskbarIcon), new PropertyMetadata(null));

        /// <summary>The tooltip of the icon.</summary>
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            nameof(ToolTipText), typeof(string), typeof(TaskbarIcon), new PropertyMetadata(string.Empty));

        private readonly Forms.NotifyIcon _notifyIcon;
        private Popup _customBalloon;
        private DispatcherTimer _balloonCloseTimer;
        private bool _isDisposed;

        /// <summary>
        /// Creates the icon; it shows in the notification area once it has an <see cref="Icon"/>
        /// and is removed when the application exits.
        /// </summary>
        public TaskbarIcon()
        {
            _notifyIcon = new Forms.NotifyIcon();
            _notifyIcon.MouseUp += OnNotifyIconMouseUp;
            _notifyIcon.MouseDoubleClick += OnNotifyIconMouseDoubleClick;
            if (Application.Current != null)
                Application.Current.Exit += (sender, args) => Dispose();
        }

        /// <inheritdoc cref="PreviewTrayContextMenuOpenEvent"/>
        public event RoutedEventHandler PreviewTrayContextMenuOpen
        {
            add => AddHandler(PreviewTrayContextMenuOpenEvent, value);
            remove => RemoveHandler(PreviewTrayContextMenuOpenEvent, value);
        }

        /// <inheritdoc cref="TrayMouseDoubleClickEvent"/>
        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add => AddHandler(TrayMouseDoubleClickEvent, value);
            remove => RemoveHandler(TrayMouseDoubleClickEvent, value);
        }

        /// <inheritdoc cref="IconProperty"/>
        public System.Drawing.Icon Icon
        {
            get => (System.Drawing.Icon)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <inheritdoc cref="ToolTipTextProperty"/>
        public string ToolTipText
        {
            get => (string)GetValue(ToolTipTextProperty);
            set => SetValue(ToolTipTextProperty, value);
        }

        /// <summary>
        /// Shows a balloon tip of the system at the icon.
        /// </summary>
        /// <param name="title">The title of the balloon</param>
        /// <param name="message">The text of the balloon</param>
        /// <param name="symbol">The icon of the balloon</param>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            if (_isDisposed)
                return;

            // NotifyIcon refuses an empty text
            _notifyIcon.ShowBalloonTip(
                BalloonTipTimeout, title ?? string.Empty, string.IsNullOrEmpty(message) ? " " : message, ToToolTipIcon(symbol));
        }

        /// <summary>
        /// Shows a control as a balloon in a popup at the bottom right of the work area (next to
        /// the tray); a balloon shown before is closed first.
        /// </summary>
        /// <param name="balloon">The control to show</param>
        /// <param name="animation">The animation of the popup</param>
        /// <param name="timeout">Milliseconds after which the balloon closes; null keeps it open
        /// until <see cref="CloseBalloon"/></param>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            if (_isDisposed)
                return;

            CloseBalloon();
            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var workArea = SystemParameters.WorkArea;
            _customBalloon = new Popup
            {
                Child = balloon,
                PopupAnimation = animation,
                AllowsTransparency = true,
                StaysOpen = true,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = workArea.Right - balloon.DesiredSize.Width,
                VerticalOffset = workArea.Bottom - balloon.DesiredSize.Height
            };
            _customBalloon.IsOpen = true;

            if (timeout.HasValue)
            {
                _balloonCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                _balloonCloseTimer.Tick += (sender, args) => CloseBalloon();
                _balloonCloseTimer.Start();
            }
        }

        /// <summary>
        /// Closes the balloon shown by <see cref="ShowCustomBalloon"/>, if any.
        /// </summary>
        public void CloseBalloon()
        {
            _balloonCloseTimer?.Stop();
            _balloonCloseTimer = null;
            if (_customBalloon == null)
                return;

            _customBalloon.IsOpen = false;
            _customBalloon.Child = null;
            _customBalloon = null;
        }

        /// <summary>
        /// Closes the balloon and removes the icon from the notification area.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            CloseBalloon();
            _isDisposed = true;
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        /// <inheritdoc />
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_isDisposed)
                return;

            if (e.Property == IconProperty)
            {
                _notifyIcon.Icon = Icon;
                _notifyIcon.Visible = Icon != null;
            }
            else if (e.Property == ToolTipTextProperty)
            {
                var text = ToolTipText ?? string.Empty;
                _notifyIcon.Text = text.Length > MaxToolTipLength ? text.Substring(0, MaxToolTipLength) : text;
            }
        }

        private void OnNotifyIconMouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button != Forms.MouseButtons.Right || ContextMenu == null)
                return;

            var args = new RoutedEventArgs(PreviewTrayContextMenuOpenEvent, this);
            RaiseEvent(args);
            if (args.Handled)
                return;

            // the cursor is in pixels, the menu's offsets are in device-independent units
            var cursor = Forms.Control.MousePosition;
            double scale;
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                scale = graphics.DpiX / 96d;

            ContextMenu.Placement = PlacementMode.AbsolutePoint;
            ContextMenu.HorizontalOffset = cursor.X / scale;
            ContextMenu.VerticalOffset = cursor.Y / scale;
            ContextMenu.IsOpen = true;

            // the menu closes on a click elsewhere only when its window is in the foreground
            if (PresentationSource.FromVisual(ContextMenu) is HwndSource source)
                SetForegroundWindow(source.Handle);
        }

        private void OnNotifyIconMouseDoubleClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
                RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent, this));
        }

        private static Forms.ToolTipIcon ToToolTipIcon(BalloonIcon symbol)
        {
            return symbol == BalloonIcon.Info ? Forms.ToolTipIcon.Info : Forms.ToolTipIcon.Error;
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}

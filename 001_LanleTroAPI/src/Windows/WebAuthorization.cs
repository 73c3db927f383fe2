/*
 * Shows a login web page in an embedded WinForms browser and returns the user id and token that
 * the page passes back in a redirect URL. When the content is rendered, the browser is set up and
 * sent to the Russian or English login address. Each finished navigation is checked, and a URL
 * with id and token query values fills UserId and UserAuthToken and closes the window with a true
 * result. A dimmed overlay and a progress bar, driven by two notifying properties, are shown while
 * a page loads.
 */
namespace LanleTroAPI.Windows
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using LanleTroAPI.Web;
    using LanleTroStyle.Controls;

    /// <summary>Окно авторизации</summary>
    internal partial class WebAuthorization : LanleTroWindow, INotifyPropertyChanged
    {
        private readonly string _authorizationUrlRu = "https://auth.example/ru/applogin";
        private readonly string _authorizationUrlEn = "https://auth.example/en/applogin";
        private double _overlayRectangleOpacity;
        private Visibility _progressVisibility;

        /// <summary>Окно авторизации</summary>
        public WebAuthorization()
        {
            InitializeComponent();
            Width = 400;
            Height = 350;
            ContentRendered += OnContentRendered;
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Видимость прогрессбара во время выполнения навигации</summary>
        public Visibility ProgressVisibility
        {
            get => _progressVisibility;
            set
            {
                // Skips the change notification when the value is the same, so bindings are not
                // refreshed for nothing.
                if (Equals(value, _progressVisibility)) return;
                _progressVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Прозрачность прямоугольник для эффекта затемнения при выполнении навигации</summary>
        public double OverlayRectangleOpacity
        {
            get => _overlayRectangleOpacity;
            set
            {
                if (Equals(value, _overlayRectangleOpacity)) return;
                _overlayRectangleOpacity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Идентификатор пользователя</summary>
        public int UserId { get; set; }

        /// <summary>Токен авторизации</summary>
        public string UserAuthToken { get; set; }

        private void OnContentRendered(object sender, EventArgs e)
        {
            try
            {
                ChangeProgressBarVisibility(true);
                WebBrowserHelper.FixBrowserVersion();
                Wb.ScriptErrorsSuppressed = true;
                Wb.Navigated += WbOnNavigated;
                Wb.NewWindow += WbOnNewWindow;
                Wb.DocumentCompleted += WbOnDocumentCompleted;
                // Picks the Russian address when the current language name is in the Russian list,
                // otherwise the English one.
                Wb.Navigate(rensaRen.Language.RusWebLanguages.Contains(rensaRen.Language.CurrentLanguageName)
                    ? _authorizationUrlRu
                    : _authorizationUrlEn);
                // Progress for the first page is already switched on above; this handler switches
                // it back on for each later navigation after DocumentCompleted has hidden it.
                Wb.Navigating += WbOnNavigating;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                // A false result closes the dialog, so the caller gets no id or token.
                DialogResult = false;
            }
        }

        private void WbOnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            ChangeProgressBarVisibility(false);
        }

        private void WbOnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            ChangeProgressBarVisibility(true);
        }

        private void WbOnNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            var url = e.Url.AbsoluteUri;
            // A result URL must be more than five characters longer than a login address and must
            // carry both "?id=" and "token=".
            if ((url.Length - _authorizationUrlRu.Length > 5 ||
                 url.Length - _authorizationUrlEn.Length > 5) &&
                url.Contains("?id=") &&
                url.Contains("token="))
            {
                // Expects id first and token second: for "...?id=42&token=abc", the parts are
                // "id=42" and "token=abc", giving UserId 42 and token "abc".
                var userAuthInfo = url.Split('?')[1].Split('&');
                UserId = int.Parse(userAuthInfo[0].Split('=')[1]);
                UserAuthToken = userAuthInfo[1].Split('=')[1];
                // Setting a true result closes the window and reports success to the caller.
                DialogResult = true;
            }
        }

        private void WbOnNewWindow(object sender, CancelEventArgs e)
        {
            BtGoBack.IsEnabled = true;
            // Cancelling stops the page from opening a separate window, and the back button is
            // enabled so the user can return.
            e.Cancel = true;
        }

        private void BtGoBack_OnClick(object sender, RoutedEventArgs e)
        {
            if (Wb.CanGoBack)
                Wb.GoBack();
        }

        private void ChangeProgressBarVisibility(bool show)
        {
            if (show)
            {
                ProgressVisibility = Visibility.Visible;
                // 0.6 dims the page behind the progress bar, and 0 below removes the dimming.
                OverlayRectangleOpacity = 0.6;
            }
            else
            {
                ProgressVisibility = Visibility.Hidden;
                OverlayRectangleOpacity = 0;
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

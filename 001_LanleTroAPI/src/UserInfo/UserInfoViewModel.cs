/*
 * Drives the account screen. It decides whether the user sees the login grid, the no-connection
 * grid with offline activation, or the signed-in view with licenses and backup items. On startup
 * it checks connectivity, then reuses the stored user id and token to fetch user info; the login
 * command does the same on demand. A fetched response is encrypted into Variables.UserInfoHash,
 * which the offline path later decrypts through the ActivationKey setter to show the same data as
 * text. Once signed in, backup items are built for the user's email and can be uploaded,
 * downloaded or wiped on the server in bulk, each behind a confirmation dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using LanleTroAPI.Mvvm;
using LanleTroAPI.UserInfo.Backup;
using rensaRen;
using rensaRen.Web;
using LanleTroAPI.Windows;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using LanleTroStyle.Controls;
using LanleTroStyle.Controls.Dialogs;
using Newtonsoft.Json;

namespace LanleTroAPI.UserInfo
{
    /// <summary>
    /// View model whose state lives in the bound properties below and in the shared Variables
    /// store. The authorization, no-connection and user-info visibility flags select which grid is
    /// shown, and the methods set them as results arrive.
    /// </summary>
    internal class UserInfoViewModel : VmBase
    {
        #region Property

        private bool _authorized;
        /// <summary>
        /// Starts as true so the loading indicator shows until AuthorizationOnStartup or
        /// AuthorizationAsync reaches its final line.
        /// </summary>
        private bool _isLoading = true;
        private Visibility _authorizationVisibility = Visibility.Collapsed;
        private Visibility _noConnectionVisibility = Visibility.Collapsed;
        private Visibility _userInfoVisibility = Visibility.Collapsed;
        private bool _hasConnection;
        private string _registrationKey;
        private string _activationKey;
        private string _userInfoFromActivationKey;
        private Visibility _singleFunctionLicensesVisibility = Visibility.Collapsed;
        private Visibility _subscribeSingleLicensesVisibility = Visibility.Collapsed;
        private Visibility _subscribeCorporateLicensesVisibility = Visibility.Collapsed;
        private Visibility _noLicensesMessageVisibility = Visibility.Collapsed;
        /// <summary>
        /// Guards BackupItems. It is registered with WPF in the constructor, so the collection can
        /// be changed off the UI thread as long as each change takes this same lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The three license collections are filled by FillDisplayUserDataFromDto and emptied only
        /// by Logout. Items are appended, never replaced.
        /// </summary>
        public ObservableCollection<SingleFunctionLicenseInfoDto> SingleFunctionLicenses { get; set; } = new ObservableCollection<SingleFunctionLicenseInfoDto>();
        public ObservableCollection<SubscribeLicenseInfoDto> SubscribeSingleLicenses { get; set; } = new ObservableCollection<SubscribeLicenseInfoDto>();
        public ObservableCollection<SubscribeLicenseInfoDto> SubscribeCorporateLicenses { get; set; } = new ObservableCollection<SubscribeLicenseInfoDto>();
        /// <summary>
        /// Owner for the dialogs and the progress overlay, and handed to each backup item. It must
        /// be set before backup items are built or any bulk command runs.
        /// </summary>
        public LanleTroWindow ParentWindow { get; set; }
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Each setter in this class returns early on an equal value, so a no-op assignment
                // raises no change notification.
                if (Equals(value, _isLoading)) return;
                _isLoading = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// <c>true</c> - if authorization succeed
        /// </summary>
        public bool Authorized
        {
            get => _authorized;
            set
            {
                if (Equals(value, _authorized)) return;
                _authorized = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of authorization grid
        /// </summary>
        public Visibility AuthorizationVisibility
        {
            get => _authorizationVisibility;
            set
            {
                if (Equals(value, _authorizationVisibility)) return;
                _authorizationVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of No connection grid
        /// </summary>
        public Visibility NoConnectionVisibility
        {
            get => _noConnectionVisibility;
            set
            {
                if (Equals(value, _noConnectionVisibility)) return;
                _noConnectionVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visibility of UserInfo grid
        /// </summary>
        public Visibility UserInfoVisibility
        {
            get => _userInfoVisibility;
            set
            {
                if (Equals(value, _userInfoVisibility)) return;
                _userInfoVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Check connection to services
        /// </summary>
        public bool HasConnection
        {
            get => _hasConnection;
            set
            {
                if (Equals(value, _hasConnection)) return;
                _hasConnection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Filled only on the offline path, with the encrypted disk serial numbers string from
        /// Registration.
        /// </summary>
        public string RegistrationKey
        {
            get => _registrationKey;
            set
            {
                if (Equals(value, _registrationKey)) return;
                _registrationKey = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Activation key
        /// </summary>
        public string ActivationKey
        {
            get => _activationKey;
            set
            {
                if (Equals(value, _activationKey)) return;
                _activationKey = value;
                OnPropertyChanged();
                // Setting the key decodes it at once, so assigning it from AuthorizationOnStartup
                // or from the bound text box both refreshes UserInfoFromActivationKey and may
                // change Variables.UserInfoHash. The decoder can itself set ActivationKey back to
                // empty, which re-enters this setter once more with an empty value.
                FillDataFromActivationKey();
            }
        }

        /// <summary>
        /// Multi-line text built from a decoded activation key, or a localized message saying why
        /// the key could not be used.
        /// </summary>
        public string UserInfoFromActivationKey
        {
            get => _userInfoFromActivationKey;
            set
            {
                if (Equals(value, _userInfoFromActivationKey)) return;
                _userInfoFromActivationKey = value;
                OnPropertyChanged();
            }
        }

        public Visibility SingleFunctionLicensesVisibility
        {
            get => _singleFunctionLicensesVisibility;
            set
            {
                if (Equals(value, _singleFunctionLicensesVisibility)) return;
                _singleFunctionLicensesVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility SubscribeSingleLicensesVisibility
        {
            get => _subscribeSingleLicensesVisibility;
            set
            {
                if (Equals(value, _subscribeSingleLicensesVisibility)) return;
                _subscribeSingleLicensesVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility SubscribeCorporateLicensesVisibility
        {
            get => _subscribeCorporateLicensesVisibility;
            set
            {
                if (Equals(value, _subscribeCorporateLicensesVisibility)) return;
                _subscribeCorporateLicensesVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility NoLicensesMessageVisibility
        {
            get => _noLicensesMessageVisibility;
            set
            {
                if (Equals(value, _noLicensesMessageVisibility)) return;
                _noLicensesMessageVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Была ли уже загружена конфигурация
        /// </summary>
        public bool ConfigurationFileWasDownloaded { get; set; }

        /// <summary>
        /// Get-only, so the same instance is kept for the view model's lifetime; that instance is
        /// the one registered for cross-thread synchronization in the constructor.
        /// </summary>
        public ObservableCollection<BackupItem> BackupItems { get; }

        /// <summary>
        /// Id user from original site
        /// </summary>
        public int OriginalSiteUserId { get; set; }

        /// <summary>
        /// User is blocked
        /// </summary>
        public bool IsBlocked { get; set; }

        /// <summary>
        /// Unique workplaces counter
        /// </summary>
        public int UniqWorkplaceCount { get; set; }

        /// <summary>
        /// Full name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Login on original site
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }
        #endregion

        public UserInfoViewModel()
        {
            BackupItems = new ObservableCollection<BackupItem>();
            // Registers BackupItems with _lock so WPF bindings take that lock when reading. The
            // adds in InitializeBackupItemsAsync and the clear in Logout take the same lock.
            BindingOperations.EnableCollectionSynchronization(BackupItems, _lock);
        }

        /// <summary>
        /// Each command property builds a new command object every time it is read. The async
        /// commands wrap the Task-returning methods below.
        /// </summary>
        public ICommand AuthorizationCommand =>
            new AsyncCommand(AuthorizationAsync);

        public ICommand LogoutCommand =>
            new RelayCommand(Logout);

        public ICommand GoToRegistrationCommand =>
            new RelayCommand(o => Process.Start("https://vendor.example/buy/user/register"));

        public ICommand UploadAllBackupItemsCommand =>
           new AsyncCommand(UploadAllBackupItems);

        public ICommand DownloadAllBackupItemsCommand =>
           new AsyncCommand(DownloadAllBackupItems);

        public ICommand DeleteAllDataOnServerCommand =>
           new AsyncCommand(DeleteAllDataOnServerAsync);

        /// <summary>
        /// Авторизация при запуске
        /// </summary>
        public async void AuthorizationOnStartup()
        {
            // The method is async void, so its caller cannot await it. Every failure is therefore
            // caught here and shown, and IsLoading is cleared afterwards whether or not an
            // exception occurred.
            try
            {
                // ConfigureAwait(true) keeps the rest of the method on the UI thread, where the
                // bound properties are set. The arguments 3 and 1000 are passed to
                // WebUtils.HasAllConnectionAsync.
                HasConnection = await WebUtils.HasAllConnectionAsync(3, 1000).ConfigureAwait(true);
                if (HasConnection)
                {
                    bool authorized = false;
                    var userId = Variables.UserId;
                    var authToken = Variables.UserAuthToken;
                    // Stored credentials are reused only when both are present. A zero id or an
                    // empty token goes straight to the authorization grid, and so does a null user
                    // info response.
                    if (userId != 0 && !string.IsNullOrEmpty(authToken))
                    {
                        var userInfoResponse = await UserInfoService.GetUserInfoResponseAsync(userId, authToken).ConfigureAwait(true);
                        if (userInfoResponse != null)
                        {
                            authorized = true;
                            ImplementUserResponseInfo(userInfoResponse);
                        }
                    }

                    if (authorized)
                    {
                        UserInfoVisibility = Visibility.Visible;
                        Authorized = true;
                        // Backup items load after the user view is shown and before IsLoading is
                        // cleared. A failure here reaches the catch and is reported, while the
                        // user view stays visible.
                        await InitializeBackupItemsAsync();
                    }
                    else
                    {
                        AuthorizationVisibility = Visibility.Visible;
                    }
                }
                else
                {
                    NoConnectionVisibility = Visibility.Visible;
                    // Offline, the registration key is built from local disk serials. A user info
                    // hash saved by an earlier successful login is fed back as the activation key,
                    // which decrypts and displays it through the ActivationKey setter.
                    var hdKeysStr = Registration.GetHdSerialNumbersString();
                    RegistrationKey = Crypto.Encrypt(hdKeysStr);
                    if (!string.IsNullOrEmpty(Variables.UserInfoHash)) ActivationKey = Variables.UserInfoHash;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Builds the backup items for the current Email with one API client and one server date
        /// shared by all of them. Items are initialized one after another, and each is added to
        /// BackupItems only after InitData completes, so the list never holds a half-initialized
        /// item. An exception propagates to the caller's catch and leaves the items added so far in
        /// place.
        /// </summary>
        private async Task InitializeBackupItemsAsync()
        {
            var apiClient = ApiClient.CreateClient();
            var serverDate = await apiClient.GetServerDate();
            foreach (var backupItem in BackupItemsFactory.GetBackupItems(Email))
            {
                backupItem.ParentWindow = ParentWindow;
                // Subscribed per item so ConfigurationFileWasDownloaded can be set whenever this
                // item reports a download.
                backupItem.OnDownloaded += BackupItemOnOnDownloaded;
                await backupItem.InitData(apiClient, serverDate);
                // Takes the lock registered in the constructor so a binding does not read the
                // collection while it changes.
                lock (_lock)
                    BackupItems.Add(backupItem);
            }
        }

        /// <summary>
        /// Flags that a configuration file arrived. Downloads of other item types are ignored, and
        /// nothing here resets the flag to false.
        /// </summary>
        private void BackupItemOnOnDownloaded(object sender, EventArgs e)
        {
            if (sender is BackupItem item)
            {
                // Загружена конфигурация
                if (item.ItemType == BackupItemType.ConfigurationFile) ConfigurationFileWasDownloaded = true;
            }
        }

        /// <summary>
        /// Авторизация
        /// </summary>
        private async Task AuthorizationAsync()
        {
            // Shows the web login dialog. A cancelled dialog or a null user info response both
            // leave authorized false and bring back the authorization grid.
            IsLoading = true;
            try
            {
                var authorized = false;
                var webAuthorization = new WebAuthorization();
                if (webAuthorization.ShowDialog() == true)
                {
                    var userId = webAuthorization.UserId;
                    var authToken = webAuthorization.UserAuthToken;
                    // The id and token are stored before the user info request, so they stay in
                    // Variables even when the response is null, and AuthorizationOnStartup will
                    // try them again on the next start.
                    Variables.UserId = userId;
                    Variables.UserAuthToken = authToken;
                    var userInfoResponse = await UserInfoService.GetUserInfoResponseAsync(userId, authToken).ConfigureAwait(true);
                    if (userInfoResponse != null)
                    {
                        ImplementUserResponseInfo(userInfoResponse);
                        authorized = true;
                    }
                }

                if (authorized)
                {
                    UserInfoVisibility = Visibility.Visible;
                    Authorized = true;
                    // The login grid is hidden explicitly because this command can be started from
                    // it; the startup success path never showed it.
                    AuthorizationVisibility = Visibility.Collapsed;
                    await InitializeBackupItemsAsync();
                }
                else
                {
                    AuthorizationVisibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Выход из учетной записи
        /// </summary>
        private void Logout(object o)
        {
            // The license collections are cleared so the next login starts from empty lists, since
            // FillDisplayUserDataFromDto only appends.
            SingleFunctionLicenses.Clear();
            SubscribeSingleLicenses.Clear();
            SubscribeCorporateLicenses.Clear();
            lock (_lock)
                BackupItems.Clear();
            // With the id, token and hash cleared, the next AuthorizationOnStartup skips the user
            // info request and, when offline, finds no activation key to restore.
            Variables.UserAuthToken = string.Empty;
            Variables.UserId = 0;
            Variables.UserInfoHash = string.Empty;
            AuthorizationVisibility = Visibility.Visible;
            UserInfoVisibility = Visibility.Collapsed;
            Authorized = false;
        }

        /// <summary>
        /// <para>Обработка ответа сервера о данных о пользователе</para>
        /// <para>Отображение данных о пользователе</para>
        /// <para>Шифрование информации о пользователе для дальнейшей работы</para>
        /// </summary>
        /// <param name="userInfoResponse">Ответ сервера</param>
        private void ImplementUserResponseInfo(UserInfoResponseDto userInfoResponse)
        {
            // The encrypted response becomes the hash that the offline path later decrypts as an
            // activation key. It is stored before the display data is filled.
            Variables.UserInfoHash = Helpers.EncryptUserInfo(userInfoResponse);

            FillDisplayUserDataFromDto(userInfoResponse);

            // Visibilities are computed after the fill, from the collection contents rather than
            // from the response.
            SingleFunctionLicensesVisibility = SingleFunctionLicenses.Any()
                ? Visibility.Visible
                : Visibility.Collapsed;
            SubscribeSingleLicensesVisibility = SubscribeSingleLicenses.Any()
                ? Visibility.Visible
                : Visibility.Collapsed;
            SubscribeCorporateLicensesVisibility = SubscribeCorporateLicenses.Any()
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The no-licenses message appears only when all three lists are empty. For example, a
            // response with one corporate subscription shows only the corporate list and hides the
            // message.
            if (!SingleFunctionLicenses.Any()
                && !SubscribeSingleLicenses.Any()
                && !SubscribeCorporateLicenses.Any())
                NoLicensesMessageVisibility = Visibility.Visible;
            else
                NoLicensesMessageVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Обработка ответа от сервера для отображения на экране лицензий
        /// </summary>
        private void FillDisplayUserDataFromDto(UserInfoResponseDto userInfoResponse)
        {
            // One date is taken for the whole response, so every subscription status is judged
            // against the same moment.
            var nowDate = Registration.GetNowDate();
            OriginalSiteUserId = userInfoResponse.OriginalSiteUserId;
            // These are plain auto-properties without notifying setters, so each assignment is
            // followed by an explicit OnPropertyChanged.
            OnPropertyChanged(nameof(OriginalSiteUserId));
            Name = userInfoResponse.Name;
            OnPropertyChanged(nameof(Name));
            Login = userInfoResponse.Login;
            OnPropertyChanged(nameof(Login));
            Email = userInfoResponse.Email;
            // The email is also published to Variables. InitializeBackupItemsAsync and
            // DeleteAllDataOnServerAsync read the Email property itself.
            Variables.UserEmail = Email;
            OnPropertyChanged(nameof(Email));
            IsBlocked = UserInfoService.IsUserBlocked(userInfoResponse);
            OnPropertyChanged(nameof(IsBlocked));
            UniqWorkplaceCount = userInfoResponse.UniqWorkplaceCount;
            OnPropertyChanged(nameof(UniqWorkplaceCount));
            // Single-function licenses are copied as they are. Each subscription DTO is modified
            // in place: it gets a computed status and, if its product name is empty, a localized
            // default. It is then added to the corporate or personal list by IsCorporate.
            userInfoResponse.SingleFunctionLicenses.ForEach(SingleFunctionLicenses.Add);
            userInfoResponse.SubscribeLicenses.ForEach(s =>
            {
                s.Status = GetSubscribeStatus(s, nowDate);
                if (string.IsNullOrEmpty(s.Product)) s.Product = GetLangItem("u27");
                if (s.IsCorporate) SubscribeCorporateLicenses.Add(s);
                else SubscribeSingleLicenses.Add(s);
            });
        }

        /// <summary>
        /// Отображение информации о пользователе из ключа активации (при отсутствии соединения с сервером)
        /// </summary>
        private void FillDataFromActivationKey()
        {
            // An empty key shows a localized prompt and clears the stored hash. Otherwise the key
            // is decrypted and deserialized, with null JSON values skipped so those properties
            // keep their defaults. A result that is not a UserInfoResponseDto, including a null
            // one, gets the u34 message.
            if (!string.IsNullOrEmpty(ActivationKey))
            {
                try
                {
                    if (JsonConvert.DeserializeObject(
                        Crypto.Decrypt(ActivationKey),
                        typeof(UserInfoResponseDto), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) is UserInfoResponseDto userInfo)
                    {
                        // Only keys built from local data are accepted. For any other decoded
                        // object the stored hash and the key are cleared, and clearing the key
                        // re-enters this method through the setter, which then takes the empty-key
                        // branch.
                        if (userInfo.IsLocalData)
                        {
                            // The key's registration key must match the local disk serial numbers.
                            // On a mismatch only a message is shown, and the stored hash is left
                            // as it was.
                            if (Registration.IsMatchHdSerialNumbers(userInfo.RegistrationKey))
                            {
                                Variables.UserEmail = userInfo.Email;
                                string resultString = string.Empty;
                                resultString += $"{GetLangItem("u28")}: {userInfo.Name}\n";
                                resultString += $"{GetLangItem("u29")}: {userInfo.Login}\n";
                                resultString += $"{GetLangItem("u30")}: {userInfo.Email}\n";
                                resultString += $"{GetLangItem("u31")}: {GetDisplayBlockStatus(UserInfoService.IsUserBlocked(userInfo))}\n\n";
                                resultString += $"{GetLangItem("u32")}:\n\n";
                                // The text lists name, login, email and block status, then up to
                                // three sections. Each section is framed by 50-character '=' rules
                                // and is written only when it has entries.
                                if (userInfo.SingleFunctionLicenses.Any())
                                {
                                    resultString += $"{new string('=', 50)}\n{GetLangItem("l1")}:\n{new string('=', 50)}\n";
                                    foreach (var product in userInfo.SingleFunctionLicenses)
                                    {
                                        resultString +=
                                            "    " + GetLangItem("u16") + $" {Language.GetFunctionLocalName(product.FunctionName, product.DefLocalName)} [{product.FunctionName}]\n" +
                                            $"    {GetLangItem("u17")} {product.ProductFor}\n" +
                                            $"    {GetLangItem("u18")} {product.ProductVersion}\n\n";
                                    }
                                }

                                var personalSubscriptions = userInfo.SubscribeLicenses.Where(l => !l.IsCorporate).ToList();
                                if (personalSubscriptions.Any())
                                {
                                    resultString += $"{new string('=', 50)}\n{GetLangItem("l2")}:\n{new string('=', 50)}\n";
                                    foreach (var sub in personalSubscriptions)
                                    {
                                        // An empty product name falls back to the same localized
                                        // default used in FillDisplayUserDataFromDto.
                                        var product = string.IsNullOrEmpty(sub.Product)
                                            ? GetLangItem("u27")
                                            : sub.Product;
                                        resultString +=
                                            "    " + $"{GetLangItem("u17")} {product}\n" +
                                            $"    {GetLangItem("u20")} {sub.PeriodInMonth}\n" +
                                            $"    {GetLangItem("u21")} {sub.StartDate:dd.MM.yyyy}\n" +
                                            $"    {GetLangItem("u22")} {sub.EndDate:dd.MM.yyyy}\n\n";
                                    }
                                }

                                var corporateSubscriptions = userInfo.SubscribeLicenses.Where(l => l.IsCorporate).ToList();
                                if (corporateSubscriptions.Any())
                                {
                                    resultString += $"{new string('=', 50)}\n{GetLangItem("l3")}:\n{new string('=', 50)}\n";
                                    foreach (var sub in corporateSubscriptions)
                                    {
                                        var product = string.IsNullOrEmpty(sub.Product) ? GetLangItem("u27") : sub.Product;
                                        // Corporate entries add the workplace count and license
                                        // key to the personal fields. Dates use the day.month.year
                                        // format.
                                        resultString +=
                                            "    " + $"{GetLangItem("u17")} {product}\n" +
                                            $"    {GetLangItem("u20")} {sub.PeriodInMonth}\n" +
                                            $"    {GetLangItem("u21")} {sub.StartDate:dd.MM.yyyy}\n" +
                                            $"    {GetLangItem("u22")} {sub.EndDate:dd.MM.yyyy}\n" +
                                            $"    {GetLangItem("u23")} {sub.WorkplaceCount}\n" +
                                            $"    {GetLangItem("u24")} {sub.LicenseKey}\n\n";
                                    }
                                }

                                UserInfoFromActivationKey = resultString;
                                // The hash is replaced by the key only after the full text is
                                // built, so a key that failed any check is never stored here.
                                Variables.UserInfoHash = ActivationKey;
                            }
                            else
                            {
                                UserInfoFromActivationKey = GetLangItem("u33");
                            }
                        }
                        else
                        {
                            Variables.UserInfoHash = string.Empty;
                            ActivationKey = string.Empty;
                        }
                    }
                    else
                    {
                        UserInfoFromActivationKey = GetLangItem("u34");
                    }
                }
                catch (FormatException x)
                {
                    // A FormatException raised while decoding the key is shown inline with its
                    // message instead of in a dialog.
                    UserInfoFromActivationKey = GetLangItem("u34") + $"{Environment.NewLine}Exception message: {x.Message}";
                }
                catch (Exception exception)
                {
                    // Any other failure is reported in a dialog, and the text is replaced by a
                    // generic message.
                    ExceptionBox.Show(exception);
                    UserInfoFromActivationKey = GetLangItem("u35");
                }
            }
            else
            {
                UserInfoFromActivationKey = GetLangItem("u36");
                Variables.UserInfoHash = string.Empty;
            }
        }

        private static string GetDisplayBlockStatus(bool isBlocked) =>
            GetLangItem(isBlocked ? "u38" : "u37");

        /// <summary>
        /// Checks run in order. A start after now wins over everything, then an end before now,
        /// then fewer than 14 days left. For example, a subscription that started 30 days ago and
        /// ends in 9 days gives NotEnoughTime, and one ending in exactly 14 days gives Allowed.
        /// </summary>
        private static SubscribeStatus GetSubscribeStatus(SubscribeLicenseInfoDto subscribeLicenseInfo, DateTime nowDate)
        {
            if (subscribeLicenseInfo.StartDate > nowDate)
                return SubscribeStatus.NotStarted;
            if (subscribeLicenseInfo.EndDate < nowDate)
                return SubscribeStatus.Ended;
            if (subscribeLicenseInfo.EndDate - nowDate < TimeSpan.FromDays(14))
                return SubscribeStatus.NotEnoughTime;
            return SubscribeStatus.Allowed;
        }

        /// <summary>
        /// Every localized string looked up through this helper comes from the LanleTroAPI section.
        /// </summary>
        private static string GetLangItem(string key) =>
            Language.GetItem("LanleTroAPI", key);

        /// <summary>
        /// Calling UploadAllBackupItemsAsync starts the work at once, and the running task is
        /// handed to the parent window's InvokeWithIndeterminateProgress.
        /// </summary>
        private async Task UploadAllBackupItems()
        {
            await ParentWindow.InvokeWithIndeterminateProgress(UploadAllBackupItemsAsync());
        }

        /// <summary>
        /// Asks for confirmation, then uploads each item that has local data, one at a time, under
        /// a cancellable progress dialog. Any exception closes the dialog if it was opened, and the
        /// error is then shown.
        /// </summary>
        private async Task UploadAllBackupItemsAsync()
        {
            ProgressDialogController controller = null;
            try
            {
                var overwriteWarning = await DialogManager.ShowMessageAsync(
                    ParentWindow,
                    Language.GetItem("LanleTroAPI", "b14"),
                    string.Empty,
                    MessageDialogStyle.AffirmativeAndNegative);
                if (overwriteWarning == MessageDialogResult.Affirmative)
                {
                    var settings = new MetroDialogSettings()
                    {
                        NegativeButtonText = Language.GetItem("LanleTroAPI", "cancel"),
                        AnimateShow = true,
                        AnimateHide = true,
                        DialogTitleFontSize = 20d
                    };
                    controller = await DialogManager.ShowProgressAsync(
                         ParentWindow,
                         Language.GetItem("LanleTroAPI", "b7"),
                         string.Empty, true, settings);
                    controller.Minimum = 0;
                    // The maximum counts all items, including the ones skipped for lacking local
                    // data.
                    controller.Maximum = BackupItems.Count;

                    for (var i = 0; i < BackupItems.Count; i++)
                    {
                        // Cancellation is checked before each item, so an upload already running
                        // finishes first.
                        if (controller.IsCanceled)
                        {
                            break;
                        }

                        var backupItem = BackupItems[i];
                        if (!backupItem.ExistLocalData)
                        {
                            continue;
                        }
                        controller.SetTitle(backupItem.Name);
                        // Progress is the item's position, so skipped items make it jump. With
                        // five items and the second skipped, it goes 1, 3, 4, 5.
                        controller.SetProgress(i + 1);
                        await backupItem.UploadAsync();
                    }
                    // The completion message is also shown after a cancel.
                    await controller.CloseAsync();
                    await DialogManager.ShowMessageAsync(
                        ParentWindow,
                        Language.GetItem("LanleTroAPI", "b4"),
                        string.Empty,
                        MessageDialogStyle.Affirmative);
                }
            }
            catch (Exception exception)
            {
                if (controller != null) await controller.CloseAsync();
                ExceptionBox.Show(exception);
            }
        }

        private async Task DownloadAllBackupItems()
        {
            await ParentWindow.InvokeWithIndeterminateProgress(DownloadAllBackupItemsAsync());
        }

        /// <summary>
        /// Mirrors the upload flow, but processes only items that have remote data and calls
        /// DownloadAsync. Each item's OnDownloaded event reaches BackupItemOnOnDownloaded.
        /// </summary>
        private async Task DownloadAllBackupItemsAsync()
        {
            ProgressDialogController controller = null;
            try
            {
                var overwriteWarning = await DialogManager.ShowMessageAsync(
                    ParentWindow,
                    Language.GetItem("LanleTroAPI", "b10"),
                    string.Empty,
                    MessageDialogStyle.AffirmativeAndNegative);
                if (overwriteWarning == MessageDialogResult.Affirmative)
                {
                    var settings = new MetroDialogSettings()
                    {
                        NegativeButtonText = Language.GetItem("LanleTroAPI", "cancel"),
                        AnimateShow = true,
                        AnimateHide = true,
                        DialogTitleFontSize = 20d
                    };
                    controller = await DialogManager.ShowProgressAsync(
                        ParentWindow,
                        Language.GetItem("LanleTroAPI", "b6"),
                        string.Empty, true, settings);
                    controller.Minimum = 0;
                    controller.Maximum = BackupItems.Count;

                    for (var i = 0; i < BackupItems.Count; i++)
                    {
                        if (controller.IsCanceled)
                        {
                            break;
                        }

                        var backupItem = BackupItems[i];
                        // Items without server data are skipped without touching the progress
                        // value.
                        if (!backupItem.ExistRemoteData)
                        {
                            continue;
                        }
                        controller.SetTitle(backupItem.Name);
                        controller.SetProgress(i + 1);
                        await backupItem.DownloadAsync();
                    }
                    await controller.CloseAsync();
                    await DialogManager.ShowMessageAsync(
                        ParentWindow,
                        Language.GetItem("LanleTroAPI", "b5"),
                        string.Empty,
                        MessageDialogStyle.Affirmative);
                }
            }
            catch (Exception exception)
            {
                if (controller != null) await controller.CloseAsync();
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// After confirmation, asks the server to clear the path for the current Email. It then
        /// marks every local item as having no remote data, without querying the server again. If
        /// the request throws, the items keep their remote flags and the error is shown.
        /// </summary>
        private async Task DeleteAllDataOnServerAsync()
        {
            try
            {
                var sure = await DialogManager.ShowMessageAsync(
                    ParentWindow,
                    Language.GetItem("LanleTroAPI", "b12"),
                    string.Empty,
                    MessageDialogStyle.AffirmativeAndNegative);
                if (sure == MessageDialogResult.Affirmative)
                {
                    // The client is disposed once the request completes.
                    using (var client = ApiClient.CreateClient())
                    {
                        await client.ClearUserPath(new[] { Email });
                    }

                    // Reset locally, so the download command skips all items until they are
                    // initialized again.
                    foreach (var backupItem in BackupItems)
                    {
                        backupItem.ExistRemoteData = false;
                        backupItem.RemoteFilesCount = 0;
                    }

                    await DialogManager.ShowMessageAsync(
                        ParentWindow,
                        Language.GetItem("LanleTroAPI", "b13"),
                        string.Empty,
                        MessageDialogStyle.Affirmative);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }
    }
}

/*
 * Every five seconds, reads the encrypted user info cached in HKCU\LanleTro and asks the server
 * for the user's last purchase date. When that date is later than the cached request time, it
 * fetches fresh user info with the stored auth token, encrypts it, writes it back and shows a
 * confirmation balloon. Without a stored token it shows an error balloon instead. The pass is
 * skipped when the cache is missing or cannot be decrypted, or when it is marked as local data.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Win32;
using JetBrains.Annotations;
using rensaRen.Helpers;
using rensaRen.Web;
using rensaRen.Web.Dto;
using Newtonsoft.Json;

namespace rensaRen.TimeCheckers
{
    public class UserInfoChecker
    {
        public async void StartLoop()
        {
            await Task.Run(async () =>
            {
                var cancellationToken = UpdaterHelpers.CancellationTokenSource.Token;

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(5000, cancellationToken);

                        if (UpdaterHelpers.IsUpdatingProcess)
                            continue;

                        // A missing value reads as an empty string, which makes the next call
                        // return null and skips the pass.
                        var hash = GetRegistryValue("UserInfoHash");

                        var userInfo = GetUserInfoResponseFromHash(hash);
                        if (userInfo == null)
                            continue;

                        if (userInfo.IsLocalData)
                            continue;
                        
                        using (var apiClient = ApiClient.CreateClient(2))
                        {
                            // A failed lookup keeps DateTime.MinValue. No date compares later than
                            // that value, so no refresh follows.
                            var lastPurchaseDate = DateTime.MinValue;
                            try
                            {
                                lastPurchaseDate = await apiClient.GetLastPurchaseEventAsync(userInfo.OriginalSiteUserId);
                            }
                            catch
                            {
                                // ignore
                            }

                            var currentDispatcher = Application.Current.Dispatcher;
                            // Refreshes only when a purchase happened after the cached info was
                            // requested.
                            if (lastPurchaseDate > userInfo.RequestDateTime && currentDispatcher != null)
                            {
                                var token = GetRegistryValue("UserAuthToken");
                                if (!string.IsNullOrEmpty(token))
                                {
                                    // Получим новые данные пользователя на сервере
                                    var infoResponseDto = await GetUserInfoResponseAsync(apiClient, userInfo.OriginalSiteUserId, token);
                                    if (infoResponseDto != null)
                                    {
                                        var newHash = EncryptUserInfo(infoResponseDto);
                                        // An empty result means encryption failed; nothing is
                                        // stored and no balloon is shown.
                                        if (!string.IsNullOrEmpty(newHash))
                                        {
                                            SetRegistryValue("UserInfoHash", newHash);
                                            await currentDispatcher.BeginInvoke(new Action(() =>
                                            {
                                                App.NotifyIcon.ShowBalloonTip(
                                                    "LanleTro",
                                                    Language.GetItem("AutoUpdater", "msg33"),
                                                    BalloonIcon.Info);
                                            }));
                                        }
                                    }
                                }
                                else
                                {
                                    // Nothing here changes the cached state. While the purchase
                                    // date stays later than the cached request time and no token
                                    // is stored, this error balloon appears again on every pass.
                                    await currentDispatcher.BeginInvoke(new Action(() =>
                                    {
                                        App.NotifyIcon.ShowBalloonTip(
                                            "LanleTro",
                                            Language.GetItem("AutoUpdater", "msg34"),
                                            BalloonIcon.Error);
                                    }));
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors from the refresh request and cancellations of the delay both land
                        // here. The loop continues until the token is cancelled.
                        UpdaterHelpers.ProcessException(exception, true);
                    }
                }
            });
        }

        /// <summary>
        /// Opens or creates HKCU\LanleTro. A missing value reads as an empty string, never null.
        /// </summary>
        private static string GetRegistryValue(string key)
        {
            var reg = Registry.CurrentUser.CreateSubKey("LanleTro");
            if (reg != null)
            {
                using (reg)
                {
                    // GetValue's default gives an empty string for a missing value, and ToString
                    // turns a non-string value into text.
                    return reg.GetValue(key, string.Empty).ToString();
                }
            }
            else return string.Empty;
        }

        private static void SetRegistryValue(string key, string value)
        {
            var reg = Registry.CurrentUser.CreateSubKey("LanleTro");
            if (reg != null)
            {
                using (reg)
                {
                    reg.SetValue(key, value, RegistryValueKind.String);
                }
            }
        }

        [CanBeNull]
        private static UserInfoResponseDto GetUserInfoResponseFromHash(string hash)
        {
            // Empty input yields null without attempting decryption.
            return !string.IsNullOrEmpty(hash)
                ? DecryptUserInfo(hash)
                : null;
        }

        private static string EncryptUserInfo(UserInfoResponseDto userInfoResponse)
        {
            try
            {
                var json = JsonConvert.SerializeObject(userInfoResponse, Formatting.None);
                // These parameters must match DecryptUserInfo exactly, or values written here can
                // no longer be read back.
                return Crypto.Encrypt(
                    json,
                    "PASSPHRASE_PLACEHOLDER",
                    "SALT_PLACEHOLDER",
                    "SHA1",
                    3, "IV_PLACEHOLDER16",
                    256);
            }
            catch
            {
                // An empty string signals failure, and the caller checks for it.
                return string.Empty;
            }
        }

        [CanBeNull]
        private static UserInfoResponseDto DecryptUserInfo(string userInfoHash)
        {
            if (string.IsNullOrEmpty(userInfoHash))
                return null;
            try
            {
                var json = Crypto.Decrypt(
                    userInfoHash,
                    "PASSPHRASE_PLACEHOLDER",
                    "SALT_PLACEHOLDER",
                    "SHA1",
                    3, "IV_PLACEHOLDER16",
                    256);
                // The as cast yields null if the result is not a UserInfoResponseDto, and the
                // caller treats null as no cached info.
                return JsonConvert.DeserializeObject(json, typeof(UserInfoResponseDto),
                    new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) as UserInfoResponseDto;
            }
            catch
            {
                // A decryption or parse failure becomes null, so the loop skips the pass instead
                // of reporting an error.
                return null;
            }
        }
        
        [CanBeNull]
        private static async Task<UserInfoResponseDto> GetUserInfoResponseAsync(ApiClient apiClient, int userId, string authToken)
        {
            // The request identifies the machine by the chosen MAC address and the serial numbers
            // of every hard drive Registration reports.
            var requestDto = new UserInfoRequestDto
            {
                UserId = userId,
                Token = authToken,
                MacAddress = GetMacAddress(),
                HdSerialNumbers = Registration.HdCollection().Cast<Registration.HardDrive>().Select(hd => hd.SerialNo).ToList()
            };
            var userInfoResponseDto = await apiClient.GetUserInfoAsync(requestDto).ConfigureAwait(true);
            if (userInfoResponseDto != null)
            {
                // A null license list throws here, and the exception reaches the loop's catch.
                foreach (var infoDto in userInfoResponseDto.SingleFunctionLicenses)
                {
                    // Localizes each license's display name, with DefLocalName as the value
                    // Language.GetFunctionLocalName receives as its default.
                    infoDto.LocalName = Language.GetFunctionLocalName(infoDto.FunctionName, infoDto.DefLocalName);
                }
            }

            return userInfoResponseDto;
        }

        private static string GetMacAddress()
        {
            var physicalAddress = string.Empty;
            // Starting at -1 lets an interface that reports speed 0 still qualify.
            long maxSpeed = -1;

            foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var tempAddress = netInterface.GetPhysicalAddress().ToString();

                // PhysicalAddress.ToString gives hex digits without separators, so a six-byte MAC
                // is 12 characters. The fastest interface with such an address wins, and on a tie
                // the first one found is kept. For example, a 100 Mbps adapter followed by a 1
                // Gbps adapter yields the 1 Gbps address.
                if (netInterface.Speed > maxSpeed && !string.IsNullOrEmpty(tempAddress) && tempAddress.Length >= 12)
                {
                    maxSpeed = netInterface.Speed;
                    physicalAddress = tempAddress;
                }
            }

            // Empty when no interface qualifies.
            return physicalAddress;
        }
    }
}

/*
 * Fetches the user's license status from the web API, keeps it encrypted in Variables.UserInfoHash
 * and answers from that cache whether a function is licensed. GetUserInfoAsync runs only after a
 * connection check and when a user id and token exist. It then calls GetUserInfoResponseAsync,
 * which sends the MAC address and drive serials, and stores the response encrypted through
 * Helpers. IsFunctionBought decrypts that cache and checks three things in turn: blocking, active
 * non-corporate subscriptions and single-function licenses. ShowUserInfo opens a modal window
 * whose view model starts authorization once the window content has rendered.
 */
using System.Threading.Tasks;
using rensaRen;
using rensaRen.Web;
using rensaRen.Web.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using LanleTroAPI.Windows;
using Newtonsoft.Json;
using JetBrains.Annotations;

namespace LanleTroAPI.UserInfo
{
    /// <summary>Сервис работы с информацией о лицензионном статусе пользователя</summary>
    public static class UserInfoService
    {
        /// <summary>Show user info</summary>
        /// <returns>True - if configuration file was downloaded</returns>
        public static bool ShowUserInfo()
        {
            var vm = new UserInfoViewModel();
            var win = new Windows.UserInfoWindow { DataContext = vm };
            vm.ParentWindow = win;
            // ReSharper disable once AccessToDisposedClosure // тут закрывать нечего
            win.ContentRendered += (sender, args) => vm.AuthorizationOnStartup();
            win.ShowDialog();
            // Read only after ShowDialog returns, so it reflects whatever the view model set while
            // the window was open.
            return vm.ConfigurationFileWasDownloaded;
        }

        /// <summary>Асинхронная информация о лицензионном статусе</summary>
        public static async Task GetUserInfoAsync()
        {
            // If the connection check fails nothing is fetched and UserInfoHash keeps its previous
            // value.
            if (await WebUtils.HasAllConnectionAsync(3, 1000).ConfigureAwait(false))
            {
                var userId = Variables.UserId;
                var token = Variables.UserAuthToken;
                // A zero id or empty token means there is no login to query with, so the cache is
                // left as it is.
                if (userId != 0 && !string.IsNullOrEmpty(token))
                {
                    var userInfoResponse = await GetUserInfoResponseAsync(userId, token).ConfigureAwait(false);
                    // A null response also leaves the old hash in place; only a real response
                    // replaces it.
                    if (userInfoResponse != null)
                        Variables.UserInfoHash = Helpers.EncryptUserInfo(userInfoResponse);
                }
            }
        }

        /// <summary>Асинхронная информация о лицензионном статусе</summary>
        /// <param name="userId">Id пользователя</param>
        /// <param name="authToken">Токен авторизации</param>
        [CanBeNull]
        public static async Task<UserInfoResponseDto> GetUserInfoResponseAsync(int userId, string authToken)
        {
            string macAddress;
            List<string> hdSerialNumbers;
            // Errors while reading adapters or drives are shown to the user and then rethrown, so
            // the caller still receives the exception.
            try
            {
                macAddress = Helpers.GetMacAddress();
                hdSerialNumbers = Registration.HdCollection().Cast<Registration.HardDrive>().Select(hd => hd.SerialNo).ToList();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                throw;
            }

            // Diagnostic lines for ExceptionBox mask the token but keep the hardware identifiers.
            var additionalDataForExceptionBox = new List<string>
            {
                $"UserId: {userId}",
                "Token: ***",
                $"MacAddress: {macAddress}",
                $"HD serials: {string.Join(",", hdSerialNumbers)}"
            };

            var requestDto = new UserInfoRequestDto
            {
                UserId = userId,
                Token = authToken,
                MacAddress = macAddress,
                HdSerialNumbers = hdSerialNumbers
            };
            try
            {
                using (var apiClient = ApiClient.CreateClient())
                {
                    // ConfigureAwait(true) resumes on the captured context, so the localization
                    // loop and return run there.
                    var userInfoResponseDto = await apiClient.GetUserInfoAsync(requestDto).ConfigureAwait(true);

                    if (userInfoResponseDto != null)
                    {
                        // добавляем локальные названия функций
                        foreach (var singleFunctionLicense in userInfoResponseDto.SingleFunctionLicenses)
                        {
                            singleFunctionLicense.LocalName = Language.GetFunctionLocalName(
                                singleFunctionLicense.FunctionName,
                                singleFunctionLicense.DefLocalName);
                        }
                    }

                    return userInfoResponseDto;
                }
            }
            catch (Exception exception)
            {
                // Serializing the masked copy can itself fail; the inner catch then shows the
                // original exception with only the plain diagnostic list, and either way the
                // exception is rethrown.
                try
                {
                    // пресбразуем в строки
                    var strDto = JsonConvert.SerializeObject(new UserInfoRequestDto
                    {
                        UserId = requestDto.UserId,
                        Token = "***",
                        MacAddress = requestDto.MacAddress,
                        HdSerialNumbers = requestDto.HdSerialNumbers
                    });

                    ExceptionBox.Show(exception, new List<string> { strDto }.Concat(additionalDataForExceptionBox).ToList());
                }
                catch
                {
                    ExceptionBox.Show(exception, additionalDataForExceptionBox);
                }
                throw;
            }
        }

        /// <summary>Получение информации из id (автоматически)</summary>
        /// <history>16-06-2017</history>
        /// <returns>Информация о лицензионном статусе пользователя</returns>
        [CanBeNull]
        public static UserInfoResponseDto GetUserInfoResponseFromHash()
        {
            var userInfoHash = Variables.UserInfoHash;
            if (!string.IsNullOrEmpty(userInfoHash))
            {
                // Decryption or parsing failures also come back as null, so callers treat a
                // corrupt cache like a missing one.
                return Helpers.DecryptUserInfo(userInfoHash);
            }
            return null;
        }

        // ReSharper disable once InconsistentNaming
        /// <summary>Проверка на наличие лицензии на функцию</summary>
        /// <param name="functionName">Имя, например FragHatch</param>
        /// <param name="version">Версия функции</param>
        /// <history>2017-04-14</history>
        /// <returns>true - в наличии</returns>
        public static bool IsFunctionBought(string functionName, string version)
        {
            // The cache is decrypted and parsed on every call; code checking many functions can
            // decrypt once and use the three-argument overload.
            var userInfo = GetUserInfoResponseFromHash();
            return IsFunctionBought(functionName, version, userInfo);
        }

        // ReSharper disable once InconsistentNaming
        /// <summary>Проверка на наличие лицензии на функцию</summary>
        /// <param name="functionName">Имя, например FragHatch</param>
        /// <param name="version">Версия функции</param>
        /// <param name="userInfo">Информация о лицензионном статусе пользователя</param>
        /// <history>2017-04-14</history>
        /// <returns>true - в наличии</returns>
        public static bool IsFunctionBought(string functionName, string version, UserInfoResponseDto userInfo)
        {
            // A null userInfo or a blocked user yields false before any license is examined.
            if (userInfo != null && !IsUserBlocked(userInfo))
            {
                // Corporate subscriptions are filtered out and never grant a function here.
                var subs = userInfo.SubscribeLicenses.Where(s => !s.IsCorporate).ToList();
                // Коммерческая подписка
                if (subs.Any())
                {
                    var nowDate = Registration.GetNowDate();
                    foreach (var sub in subs)
                    {
                        // The first active subscription with an empty Product grants everything;
                        // one with a named product grants the function only if it is installed
                        // under that product.
                        if (sub.IsActiveSubscribe(nowDate))
                        {
                            // Подписка для всех продуктов
                            if (string.IsNullOrEmpty(sub.Product))
                                return true;
                            // указан продукт
                            if (IsFunctionForProduct(functionName, sub.Product))
                                return true;
                        }
                    }
                }
                // Needs an exact, case-sensitive match on both name and version, so a license for
                // version "2" does not cover version "3".
                var single = userInfo.SingleFunctionLicenses.FirstOrDefault(f => 
                    f.FunctionName == functionName && f.ProductVersion == version);
                // Лицензия на одну функцию
                if (single != null)
                    return true;
            }
            return false;
        }

        /// <summary>Проверка - заблокирован ли пользователь</summary>
        /// <param name="userInfoResponse">Информация о лицензионном статусе</param>
        /// <returns>true - заблокрован</returns>
        public static bool IsUserBlocked(UserInfoResponseDto userInfoResponse)
        {
            // A token block is lifted only when IgnoreBlockByToken is set and there is no admin
            // block. Token block with ignore and no admin block gives false. Token block with
            // ignore plus admin block gives true. No token block with admin block gives true.
            if (userInfoResponse.IsBlockedByToken)
            {
                if (userInfoResponse.IgnoreBlockByToken && !userInfoResponse.IsBlockedByAdmin)
                    return false;
                return true;
            }

            if (userInfoResponse.IsBlockedByAdmin) 
                return true;

            return false;
        }

        private static bool IsActiveSubscribe(this SubscribeLicenseInfoDto subscribeLicense, DateTime nowDate)
        {
            // Both ends are inclusive: nowDate equal to StartDate or EndDate still counts as
            // active.
            if (nowDate < subscribeLicense.StartDate)
                return false;
            if (nowDate > subscribeLicense.EndDate)
                return false;
            return true;
        }

        /// <summary>
        /// A function belongs to a product when a top-level folder named exactly funcName exists in
        /// Functions under Constants.CurrentDirectory for that product. For example, "FragHatch"
        /// with "Revit" is true if Functions\Revit\FragHatch exists. Matching is ordinal and
        /// case-sensitive, and any product other than the three names returns false.
        /// </summary>
        private static bool IsFunctionForProduct(string funcName, string productFor)
        {
            if (productFor.Equals("AutoCAD"))
            {
                var acadFolder = System.IO.Path.Combine(Constants.CurrentDirectory, "Functions", "AutoCAD");
                if (System.IO.Directory.Exists(acadFolder))
                {
                    foreach (var directory in System.IO.Directory.GetDirectories(acadFolder, "*", System.IO.SearchOption.TopDirectoryOnly))
                    {
                        var dir = new System.IO.DirectoryInfo(directory);
                        if (dir.Name.Equals(funcName)) 
                            return true;
                    }
                }
            }
            if (productFor.Equals("Revit"))
            {
                var revitFolder = System.IO.Path.Combine(Constants.CurrentDirectory, "Functions", "Revit");
                if (System.IO.Directory.Exists(revitFolder))
                {
                    foreach (var directory in System.IO.Directory.GetDirectories(revitFolder, "*", System.IO.SearchOption.TopDirectoryOnly))
                    {
                        var dir = new System.IO.DirectoryInfo(directory);
                        if (dir.Name.Equals(funcName)) 
                            return true;
                    }
                }
            }
            if (productFor.Equals("Renga"))
            {
                var rengaFunctionsFolder = System.IO.Path.Combine(Constants.CurrentDirectory, "Functions", "Renga");
                if (System.IO.Directory.Exists(rengaFunctionsFolder))
                {
                    foreach (var directory in System.IO.Directory.GetDirectories(rengaFunctionsFolder, "*", System.IO.SearchOption.TopDirectoryOnly))
                    {
                        var dir = new System.IO.DirectoryInfo(directory);
                        if (dir.Name.Equals(funcName)) 
                            return true;
                    }
                }
            }

            return false;
        }
    }
}

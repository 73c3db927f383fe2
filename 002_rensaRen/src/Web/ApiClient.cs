using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using rensaRen.Web.Dto;
using rensaRen.Web.Models.Exceptions;

namespace rensaRen.Web
{
    /// <summary>
    /// Клиент веб-сервиса LanleTro. Ответ с ошибкой выбрасывается как <see cref="ApiException"/>
    /// </summary>
    public class ApiClient : IDisposable
    {
        /// <summary>
        /// Имя значения в HKCU\LanleTro с адресом веб-сервиса
        /// </summary>
        public const string BaseAddressSettingName = "ApiBaseAddress";

        /// <summary>
        /// Адрес веб-сервиса по умолчанию
        /// </summary>
        public const string DefaultBaseAddress = "https://api.lanletro.example/";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new VersionConverter() }
        };

        private readonly HttpClient _httpClient;

        private ApiClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Создание клиента
        /// </summary>
        /// <param name="timeoutInMinutes">Время ожидания ответа, минут</param>
        public static ApiClient CreateClient(int timeoutInMinutes = 1)
        {
            var baseAddress = RegistryUtils.GetValue(BaseAddressSettingName, DefaultBaseAddress);
            return new ApiClient(new HttpClient
            {
                BaseAddress = new Uri(baseAddress.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromMinutes(timeoutInMinutes)
            });
        }

        /// <summary>
        /// Последние версии всех компонентов
        /// </summary>
        public Task<List<ComponentDto>> GetAllComponentsAsync()
        {
            return GetAsync<List<ComponentDto>>("api/components");
        }

        /// <summary>
        /// Все функции (плагины) LanleTro
        /// </summary>
        public Task<List<FunctionDto>> GetAllFunctionsAsync()
        {
            return GetAsync<List<FunctionDto>>("api/functions");
        }

        /// <summary>
        /// Информация о файлах, общих для компонентов
        /// </summary>
        public async Task<IEnumerable<RemoteFileInfoDto>> GetExtGeneralFileInfosAsync()
        {
            return await GetAsync<List<RemoteFileInfoDto>>("api/extgeneralfiles").ConfigureAwait(false);
        }

        /// <summary>
        /// Загрузка файла, общего для компонентов
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        public Task<Stream> DownloadExtGeneralFileAsync(string fileName)
        {
            return GetStreamAsync("api/extgeneralfiles/" + Uri.EscapeDataString(fileName));
        }

        /// <summary>
        /// Новости
        /// </summary>
        /// <param name="date">Текущая дата пользователя</param>
        public Task<List<NewsDto>> GetNewsAsync(DateTime date)
        {
            return GetAsync<List<NewsDto>>("api/news?date=" + Uri.EscapeDataString(date.ToString("s")));
        }

        /// <summary>
        /// Дата последней покупки пользователя
        /// </summary>
        /// <param name="userId">Id пользователя на сайте</param>
        public Task<DateTime> GetLastPurchaseEventAsync(int userId)
        {
            return GetAsync<DateTime>("api/purchases/last?userId=" + userId);
        }

        /// <summary>
        /// Информация о лицензиях пользователя
        /// </summary>
        /// <param name="request">Данные пользователя и компьютера</param>
        public async Task<UserInfoResponseDto> GetUserInfoAsync(UserInfoRequestDto request)
        {
            var content = new StringContent(JsonConvert.SerializeObject(request, JsonSettings), Encoding.UTF8, "application/json");
            using (var response = await SendAsync(new HttpRequestMessage(HttpMethod.Post, "api/userinfo") { Content = content }).ConfigureAwait(false))
            {
                return await ReadAsync<UserInfoResponseDto>(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Настройки почты для отправки отчетов об ошибках
        /// </summary>
        public Task<EmailSettingsDto> GetEmailSettings()
        {
            return GetAsync<EmailSettingsDto>("api/emailsettings");
        }

        /// <summary>
        /// Текущая дата на сервере
        /// </summary>
        public Task<DateTime> GetServerDate()
        {
            return GetAsync<DateTime>("api/serverdate");
        }

        /// <summary>
        /// Информация о файлах пользователя в папке на сервере
        /// </summary>
        /// <param name="pathTree">Путь к папке на сервере (по частям)</param>
        public Task<List<RemoteFileInfoDto>> GetUserFileInfos(string[] pathTree)
        {
            return GetAsync<List<RemoteFileInfoDto>>("api/userfiles?path=" + GetPath(pathTree));
        }

        /// <summary>
        /// Загрузка файла пользователя на сервер
        /// </summary>
        /// <param name="pathTree">Путь к папке на сервере (по частям)</param>
        /// <param name="localFilePath">Локальный файл</param>
        /// <param name="overwrite">Перезаписать файл на сервере, если он есть</param>
        /// <param name="throwOnError">True - выбросить исключение при ошибке сервера, иначе вернуть False</param>
        /// <returns>True - если файл загружен</returns>
        public async Task<bool> UploadUserFile(string[] pathTree, string localFilePath, bool overwrite, bool throwOnError)
        {
            var uri = $"api/userfiles/file?path={GetPath(pathTree)}&name={Uri.EscapeDataString(Path.GetFileName(localFilePath))}&overwrite={overwrite}";
            try
            {
                using (var response = await SendAsync(new HttpRequestMessage(HttpMethod.Put, uri) { Content = new ByteArrayContent(File.ReadAllBytes(localFilePath)) }).ConfigureAwait(false))
                {
                    return true;
                }
            }
            catch (ApiException) when (!throwOnError)
            {
                return false;
            }
        }

        /// <summary>
        /// Получение файла пользователя с сервера
        /// </summary>
        /// <param name="pathTree">Путь к папке на сервере (по частям)</param>
        /// <param name="fileName">Имя файла</param>
        public Task<Stream> DownloadUserFile(string[] pathTree, string fileName)
        {
            return GetStreamAsync($"api/userfiles/file?path={GetPath(pathTree)}&name={Uri.EscapeDataString(fileName)}");
        }

        /// <summary>
        /// Удаление папки пользователя на сервере со всем содержимым
        /// </summary>
        /// <param name="pathTree">Путь к папке на сервере (по частям)</param>
        public async Task ClearUserPath(string[] pathTree)
        {
            using (await SendAsync(new HttpRequestMessage(HttpMethod.Delete, "api/userfiles?path=" + GetPath(pathTree))).ConfigureAwait(false))
            {
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private static string GetPath(string[] pathTree)
        {
            return Uri.EscapeDataString(string.Join("/", pathTree));
        }

        private async Task<T> GetAsync<T>(string uri)
        {
            using (var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, uri)).ConfigureAwait(false))
            {
                return await ReadAsync<T>(response).ConfigureAwait(false);
            }
        }

        private async Task<Stream> GetStreamAsync(string uri)
        {
            using (var response = await SendAsync(new HttpRequestMessage(HttpMethod.Get, uri)).ConfigureAwait(false))
            {
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(json, JsonSettings);
        }

        /// <summary>
        /// Отправка запроса. Ответ с ошибкой выбрасывается как <see cref="ApiException"/>
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            using (request)
            {
                var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                    return response;

                using (response)
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    ErrorModel errorModel = null;
                    try
                    {
                        errorModel = JsonConvert.DeserializeObject<ErrorModel>(content);
                    }
                    catch (JsonException)
                    {
                        // тело ответа - не ErrorModel (например, html)
                    }

                    var exception = errorModel?.Error ?? new ApiException(string.IsNullOrEmpty(content) ? response.ReasonPhrase : content);
                    exception.StatusCode = errorModel?.Error != null ? errorModel.StatusCode : (int)response.StatusCode;
                    throw exception;
                }
            }
        }
    }
}

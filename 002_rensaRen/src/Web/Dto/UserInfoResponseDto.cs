using System;
using System.Collections.Generic;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Информация о доступных продуктах и лицензиях
    /// </summary>
    public class UserInfoResponseDto
    {
        /// <summary>
        /// True, если данные об лицензиях получены из кэша
        /// </summary>
        public bool IsLocalData { get; set; }

        /// <summary>
        /// Id пользователя на сайте оригинального пользователя
        /// </summary>
        public int OriginalSiteUserId { get; set; }

        /// <summary>
        /// Блокировка по токену
        /// </summary>
        public bool IsBlockedByToken { get; set; }

        /// <summary>
        /// Блокировка администратором
        /// </summary>
        public bool IsBlockedByAdmin { get; set; }

        /// <summary>
        /// True, если игнорируется блокировка пользователя по токену
        /// </summary>
        public bool IgnoreBlockByToken { get; set; }

        /// <summary>
        /// Количество введенных рабочих мест
        /// </summary>
        public int UniqWorkplaceCount { get; set; }

        /// <summary>
        /// Имя пользователя для отображения в интерфейсе
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Логин пользователя для отправки отчетов об ошибках
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Почта пользователя
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Дата и время запроса данных о лицензии
        /// </summary>
        public DateTime RequestDateTime { get; set; }

        /// <summary>
        /// Ключ регистрации
        /// </summary>
        public string RegistrationKey { get; set; }

        /// <summary>
        /// Подписки пользователя
        /// </summary>
        public List<SubscribeLicenseInfoDto> SubscribeLicenses { get; set; } = new List<SubscribeLicenseInfoDto>();

        /// <summary>
        /// Единичные лицензии пользователя
        /// </summary>
        public List<SingleFunctionLicenseInfoDto> SingleFunctionLicenses { get; set; } = new List<SingleFunctionLicenseInfoDto>();
    }
}

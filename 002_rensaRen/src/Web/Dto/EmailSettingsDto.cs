namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Настройки почты для отправки отчетов об ошибках
    /// </summary>
    public class EmailSettingsDto
    {
        /// <summary>
        /// Адрес почты (отправитель и получатель)
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// SMTP сервер
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Порт SMTP сервера
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Заданы ли все данные для отправки
        /// </summary>
        public bool IsAvailable()
        {
            return !string.IsNullOrEmpty(Address) && !string.IsNullOrEmpty(Host) && Port > 0 &&
                   !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
        }
    }
}

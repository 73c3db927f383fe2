using System.Collections.Generic;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Данные для аутентификации пользователя
    /// </summary>
    public class UserInfoRequestDto
    {
        /// <summary>
        /// Id пользователя на сайте
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Token пользователя с сайта
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// MAC-адрес
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// Серийные номера жестких дисков WMI класса Win32_PhysicalMedia
        /// </summary>
        public List<string> HdSerialNumbers { get; set; }
    }
}

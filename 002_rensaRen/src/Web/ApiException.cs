using System;
using Newtonsoft.Json;

namespace rensaRen.Web
{
    /// <summary>
    /// Ошибка, которую вернул сервер LanleTro. Приходит в теле ответа с ошибкой
    /// (<see cref="Models.Exceptions.ErrorModel.Error"/>) и выбрасывается <see cref="ApiClient"/>
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ApiException : Exception
    {
        /// <summary>
        /// Создает ошибку сервера
        /// </summary>
        /// <param name="message">Сообщение сервера</param>
        [JsonConstructor]
        public ApiException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Сообщение сервера
        /// </summary>
        [JsonProperty]
        public override string Message => base.Message;

        /// <summary>
        /// Код ответа сервера
        /// </summary>
        public int StatusCode { get; set; }
    }
}

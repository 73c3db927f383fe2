namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Новость
    /// </summary>
    public class NewsDto
    {
        /// <summary>
        /// Идентификатор новости
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Где опубликована новость: "site" или "vk"
        /// </summary>
        public string Resource { get; set; }

        /// <summary>
        /// Заголовок на русском
        /// </summary>
        public string NameRu { get; set; }

        /// <summary>
        /// Заголовок на английском
        /// </summary>
        public string NameEn { get; set; }

        /// <summary>
        /// Ссылка на новость
        /// </summary>
        public string Url { get; set; }
    }
}

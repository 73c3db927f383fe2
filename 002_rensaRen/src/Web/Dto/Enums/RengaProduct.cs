namespace rensaRen.Web.Dto.Enums
{
    /// <summary>
    /// Продукты Настройки Renga
    /// </summary>
    public enum RengaProduct
    {
        /// <summary>
        /// LanleTro для Renga
        /// </summary>
        MpRenga,

        /// <summary>
        /// МПТ Спецификация
        /// </summary>
        MpRengaSpec,
    }
}

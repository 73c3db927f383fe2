namespace rensaRen.Web.Dto.Enums
{
    /// <summary>
    /// Статус подписки
    /// </summary>
    public enum SubscribeStatus
    {
        /// <summary>
        /// Действительна
        /// </summary>
        Valid,

        /// <summary>
        /// Просрочена
        /// </summary>
        Expired,
    }
}

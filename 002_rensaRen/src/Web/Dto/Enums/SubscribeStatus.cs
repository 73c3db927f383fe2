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

        /// <summary>
        /// Еще не началась
        /// </summary>
        NotStarted,

        /// <summary>
        /// Закончилась
        /// </summary>
        Ended,

        /// <summary>
        /// Заканчивается (осталось меньше 14 дней)
        /// </summary>
        NotEnoughTime,

        /// <summary>
        /// Действует
        /// </summary>
        Allowed,
    }
}

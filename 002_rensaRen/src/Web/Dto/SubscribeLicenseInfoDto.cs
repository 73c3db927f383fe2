/*
 * Holds one subscription licence, as listed in UserInfoResponseDto.SubscribeLicenses; the
 * properties carry no checks, so nothing ties Status to StartDate and EndDate or limits
 * WorkplaceCount and PeriodInMonth.
 */
using rensaRen.Web.Dto.Enums;
using System;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Данные лицензии по подписке
    /// </summary>
    public class SubscribeLicenseInfoDto
    {
        public bool IsCorporate { get; set; }
        public string LicenseKey { get; set; }
        public int PeriodInMonth { get; set; }
        public string Product { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int WorkplaceCount { get; set; }

        /// <summary>
        /// Статус
        /// </summary>
        public SubscribeStatus Status { get; set; }
    }
}

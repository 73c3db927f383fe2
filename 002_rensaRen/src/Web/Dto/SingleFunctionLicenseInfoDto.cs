using rensaRen.Web.Dto.Enums;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Информация о единичной лицензии
    /// </summary>
    public class SingleFunctionLicenseInfoDto
    {
        /// <summary>
        /// Имя в лицензии
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// Версия для лицензии
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// Продукт, к которому относится лицензия
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Настройки Renga
        /// </summary>
        public RengaProduct RengaProduct { get; set; }

        /// <summary>
        /// Имя файла
        /// </summary>
        public string LocalName { get; set; } = string.Empty;

        /// <summary>
        /// Локальное имя сборки
        /// </summary>
        public string DefLocalName { get; set; }
    }
}

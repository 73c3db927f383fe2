using rensaRen.Web.Dto.Enums;
using System;

namespace rensaRen.Web.Dto
{
    /// <summary>
    /// Информация о компоненте
    /// </summary>
    public class ComponentDto
    {
        /// <summary>
        /// Тип компонента
        /// </summary>
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// Версия сборки. Например: 7.2.5.0
        /// </summary>
        public Version Version { get; set; }
    }
}

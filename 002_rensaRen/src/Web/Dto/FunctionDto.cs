using System;
using System.Collections.Generic;
using rensaRen.Web.Dto.Enums;

namespace rensaRen.Web.Dto
{
    public class FunctionDto
    {
        /// <summary>
        /// Имя функции для LanleTro. Сейчас это имя файла сборки
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Publication flag as sent by the server. Nothing in this class reads or enforces it.
        /// </summary>
        public bool IsPublished { get; set; }

        /// <summary>
        /// Локализованное имя плагина. На данный момент оно у плагинов всегда на русском
        /// </summary>
        public string DisplayNameRu { get; set; }

        /// <summary>
        /// Продукт, в который входит плагин
        /// </summary>
        public ProductFor ProductFor { get; set; }

        /// <summary>
        /// Продукт Настройки Renga для плагинов
        /// </summary>
        public RengaProduct RengaProduct { get; set; }

        /// <summary>
        /// Список доступных версий продукта
        /// </summary>
        public List<string> AvailProductExternalVersion { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Автор
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Цена при покупке
        /// </summary>
        public double Price { get; set; }

        /// <summary>
        /// Версия сборки. Например: 7.2.5.0
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Возможно добавить в LanleTro ленту
        /// </summary>
        public bool CanAddToRibbon { get; set; }

        /// <summary>
        /// Ссылки на видеоуроки к этой функции
        /// </summary>
        public List<string> VideoUrls { get; set; }

        /// <summary>
        /// Полный класс приложения
        /// </summary>
        public string AppFullClassName { get; set; }

        /// <summary>
        /// Идентификатор сборки (надстройки) Revit для прицепления к LanleTro ленте
        /// </summary>
        public string AddInId { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using rensaRen.UpdateMessages;

namespace rensaRen.Products
{
    /// <summary>
    /// Поиск установленных продуктов и регистрация функций в них
    /// </summary>
    public static class AutodeskProductsService
    {
        /// <summary>
        /// Поиск всех установленных продуктов AutoDesk из списка поддерживаемых
        /// </summary>
        public static List<AutoDeskProduct> FindAutodeskProducts()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Добавление функции в файл LanleTro.addin указанной версии Revit
        /// </summary>
        /// <param name="externalVersion">Версия Revit</param>
        /// <param name="functionName">Имя функции</param>
        /// <param name="functionPath">Путь к сборке функции</param>
        /// <param name="functionAddInId">Идентификатор надстройки</param>
        /// <param name="functionAppFullClassName">Полное имя класса приложения</param>
        /// <param name="functionAuthor">Автор</param>
        /// <param name="errors">Список ошибок обновления</param>
        public static void RegistryRevitApplicationFunction(
            string externalVersion,
            string functionName,
            string functionPath,
            string functionAddInId,
            string functionAppFullClassName,
            string functionAuthor,
            List<UpdateErrors> errors)
        {
            throw new NotImplementedException();
        }
    }
}

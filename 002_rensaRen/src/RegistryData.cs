using System;
using System.Xml.Linq;
using Microsoft.Win32;

namespace rensaRen
{
    /// <summary>
    /// Данные функций и адаптации в реестре (HKCU\LanleTro)
    /// </summary>
    public static class RegistryData
    {
        /// <summary>
        /// Сохранение данных функции. Функция с версией продукта хранится в подразделе
        /// Functions\&lt;name&gt;\&lt;extVersion&gt;, без версии продукта (Renga) - в самом разделе
        /// Functions\&lt;name&gt; со значением ProductFor
        /// </summary>
        public static void SaveFunctionData(
            string name, string onOff, string productFor, string extVersion, string file, string remind, string version)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Сохранение версии функции
        /// </summary>
        /// <returns>True - сохранено</returns>
        public static bool SaveFunctionVersionData(string name, string extVersion, string version)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Сохранение пути к файлу функции
        /// </summary>
        /// <returns>True - сохранено</returns>
        public static bool SaveFunctionFileData(string name, string extVersion, string file)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Версия функции, записанная в реестре, или null
        /// </summary>
        public static Version GetFunctionVersion(string name, string extVersion)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Файл функции существует и функция включена (хотя бы для одной версии продукта)
        /// </summary>
        public static bool FunctionFileExistAndOn(string name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Сохранение адаптации (ленты) продукта
        /// </summary>
        /// <param name="product">AutoCAD или Revit</param>
        /// <param name="cui">Xml адаптации</param>
        public static void SaveCuiFromXElement(string product, XElement cui)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Адаптация (лента) продуктов
        /// </summary>
        public static class Adaptation
        {
            /// <summary>
            /// Сохраненная адаптация продукта; пустой элемент, если ничего не сохранено
            /// </summary>
            /// <param name="product">AutoCAD или Revit</param>
            public static XElement GetCuiAsXElement(string product)
            {
                throw new NotImplementedException();
            }
        }
    }
}

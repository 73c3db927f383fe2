using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;

namespace rensaRen
{
    /// <summary>
    /// Данные функций и адаптации в реестре (HKCU\LanleTro)
    /// </summary>
    public static class RegistryData
    {
        private const string FunctionsKey = @"LanleTro\Functions";

        /// <summary>
        /// Сохранение данных функции. Функция с версией продукта хранится в подразделе
        /// Functions\&lt;name&gt;\&lt;extVersion&gt;, без версии продукта (Renga) - в самом разделе
        /// Functions\&lt;name&gt; со значением ProductFor
        /// </summary>
        public static void SaveFunctionData(
            string name, string onOff, string productFor, string extVersion, string file, string remind, string version)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(GetFunctionKeyName(name, extVersion)))
            {
                key.SetValue("OnOff", onOff);
                key.SetValue("ProductFor", productFor);
                key.SetValue("File", file ?? string.Empty);
                key.SetValue("Remind", remind);
                key.SetValue("Version", version);
            }
        }

        /// <summary>
        /// Сохранение версии функции
        /// </summary>
        /// <returns>True - сохранено</returns>
        public static bool SaveFunctionVersionData(string name, string extVersion, string version)
        {
            return SaveFunctionValue(name, extVersion, "Version", version);
        }

        /// <summary>
        /// Сохранение пути к файлу функции
        /// </summary>
        /// <returns>True - сохранено</returns>
        public static bool SaveFunctionFileData(string name, string extVersion, string file)
        {
            return SaveFunctionValue(name, extVersion, "File", file);
        }

        /// <summary>
        /// Версия функции, записанная в реестре, или null
        /// </summary>
        public static Version GetFunctionVersion(string name, string extVersion)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(GetFunctionKeyName(name, extVersion)))
            {
                return Version.TryParse(key?.GetValue("Version") as string, out var version) ? version : null;
            }
        }

        /// <summary>
        /// Файл функции существует и функция включена (хотя бы для одной версии продукта)
        /// </summary>
        public static bool FunctionFileExistAndOn(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            using (var functionKey = Registry.CurrentUser.OpenSubKey(GetFunctionKeyName(name, string.Empty)))
            {
                if (functionKey == null)
                    return false;

                // Функция без версий продукта
                if (functionKey.GetValue("ProductFor") != null)
                    return IsFileExistAndOn(functionKey);

                foreach (var version in functionKey.GetSubKeyNames())
                {
                    using (var versionKey = functionKey.OpenSubKey(version))
                    {
                        if (versionKey != null && IsFileExistAndOn(versionKey))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Сохранение адаптации (ленты) продукта
        /// </summary>
        /// <param name="product">AutoCAD или Revit</param>
        /// <param name="cui">Xml адаптации</param>
        public static void SaveCuiFromXElement(string product, XElement cui)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Adaptation.GetKeyName(product)))
            {
                key.SetValue(Adaptation.CuiValueName, cui.ToString(SaveOptions.DisableFormatting));
            }
        }

        private static string GetFunctionKeyName(string name, string extVersion)
        {
            return string.IsNullOrEmpty(extVersion)
                ? FunctionsKey + "\\" + name
                : FunctionsKey + "\\" + name + "\\" + extVersion;
        }

        private static bool SaveFunctionValue(string name, string extVersion, string valueName, string value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(GetFunctionKeyName(name, extVersion)))
                {
                    key.SetValue(valueName, value);
                }

                return true;
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception);
                return false;
            }
        }

        private static bool IsFileExistAndOn(RegistryKey key)
        {
            // Нет значения OnOff - функция включена
            var onOff = !bool.TryParse(key.GetValue("OnOff") as string, out var on) || on;
            var file = key.GetValue("File") as string;
            return onOff && !string.IsNullOrEmpty(file) && File.Exists(file);
        }

        /// <summary>
        /// Адаптация (лента) продуктов: HKCU\LanleTro\Adaptation\&lt;product&gt;, значение Cui
        /// </summary>
        public static class Adaptation
        {
            internal const string CuiValueName = "Cui";

            /// <summary>
            /// Сохраненная адаптация продукта; пустой элемент, если ничего не сохранено
            /// </summary>
            /// <param name="product">AutoCAD или Revit</param>
            public static XElement GetCuiAsXElement(string product)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(GetKeyName(product)))
                {
                    if (key?.GetValue(CuiValueName) is string cui && !string.IsNullOrEmpty(cui))
                        return XElement.Parse(cui);
                }

                return new XElement(product.Equals("Revit") ? "CUIRevit" : "CUI");
            }

            internal static string GetKeyName(string product)
            {
                return @"LanleTro\Adaptation\" + product;
            }
        }
    }
}

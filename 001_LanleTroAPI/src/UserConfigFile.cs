using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace LanleTroAPI
{
    /// <summary>Файл пользовательской конфигурации UserData\wellaTix.mpcf (корень LanleTro, зоны User, Config, Settings)</summary>
    public static class UserConfigFile
    {
        private static XElement _configFileXml;
        private static string _loadedFile;
        private static DateTime _loadedWriteTime;

        /// <summary>Зоны файла конфигурации (имена элементов под корнем)</summary>
        public enum ConfigFileZone
        {
            /// <summary>Данные пользователя</summary>
            User,

            /// <summary>Функции и ленты</summary>
            Config
        }

        /// <summary>Имена значений реестра (HKCU\LanleTro), переносимых в зону Settings (элемент MainSet)</summary>
        public static IEnumerable<string> TransferItemsOfSettingsZone { get; } = new[]
        {
            "CurrentLanguage", "UseProxySettings", "ProxySettingsAdress", "ProxySettingsPort", "ProxySettingsLogin"
        };

        /// <summary>Путь к файлу конфигурации</summary>
        private static string ConfigFileName => Path.Combine(Constants.UserDataDirectory, "wellaTix.mpcf");

        /// <summary>Содержимое файла конфигурации (корневой элемент). Файл перечитывается, если изменился на диске</summary>
        public static XElement ConfigFileXml
        {
            get
            {
                var file = ConfigFileName;
                var writeTime = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
                if (_configFileXml == null || file != _loadedFile || writeTime != _loadedWriteTime)
                {
                    _configFileXml = File.Exists(file)
                        ? XElement.Load(file)
                        : new XElement("LanleTro",
                            new XElement(ConfigFileZone.User.ToString()),
                            new XElement(ConfigFileZone.Config.ToString()),
                            new XElement("Settings"));
                    _loadedFile = file;
                    _loadedWriteTime = writeTime;
                }

                return _configFileXml;
            }
        }

        /// <summary>Значение атрибута элемента зоны Settings. Отсутствующее значение - пустая строка</summary>
        /// <param name="section">Имя элемента в зоне Settings, например mpNotes</param>
        /// <param name="attribute">Имя атрибута</param>
        public static string GetValue(string section, string attribute)
        {
            return ConfigFileXml.Element("Settings")?.Element(section)?.Attribute(attribute)?.Value ?? string.Empty;
        }

        /// <summary>Запись значения атрибута элемента зоны Settings</summary>
        /// <param name="section">Имя элемента в зоне Settings, например mpNotes</param>
        /// <param name="attribute">Имя атрибута</param>
        /// <param name="value">Значение</param>
        /// <param name="save">Сохранить файл</param>
        public static void SetValue(string section, string attribute, string value, bool save)
        {
            var root = ConfigFileXml;
            var settings = root.Element("Settings");
            if (settings == null)
            {
                settings = new XElement("Settings");
                root.Add(settings);
            }

            var sectionElement = settings.Element(section);
            if (sectionElement == null)
            {
                sectionElement = new XElement(section);
                settings.Add(sectionElement);
            }

            sectionElement.SetAttributeValue(attribute, value);

            if (save)
            {
                var file = ConfigFileName;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                root.Save(file);
                _loadedFile = file;
                _loadedWriteTime = File.GetLastWriteTimeUtc(file);
            }
        }
    }
}

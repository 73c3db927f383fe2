using System.IO;

namespace rensaRen
{
    /// <summary>
    /// Настройки модуля автообновления. Значения хранятся в HKCU\LanleTro\AutoUpdater
    /// </summary>
    public static class UpdaterSettings
    {
        private const string SettingsKey = RegistryUtils.LanleTroKey + @"\AutoUpdater";

        private static string _curDir;

        /// <summary>
        /// Папка программы (папка rensaRen.exe)
        /// </summary>
        public static string CurDir
        {
            get => _curDir ?? (_curDir = Path.GetDirectoryName(typeof(UpdaterSettings).Assembly.Location));
            set => _curDir = value;
        }

        /// <summary>
        /// Папка для загружаемых пакетов обновлений (создается при обращении). Удаляется после каждой установки
        /// </summary>
        public static string InstallationDirectory => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "LanleTro", "Installation")).FullName;

        /// <summary>
        /// Папка базы dwg-блоков
        /// </summary>
        public static string DwgBaseDirectory => Path.Combine(CurDir, "Data", "DwgBase");

        /// <summary>
        /// Устанавливать обновления без запроса пользователя
        /// </summary>
        public static bool UpdatesAutoInstall => GetBool(nameof(UpdatesAutoInstall), false);

        /// <summary>
        /// Интервал проверки обновлений: 0 - 30 минут, 1 - 1 час, 2 - 2 часа, 3 - 4 часа, 4 - 8 часов
        /// </summary>
        public static int UpdateCheckTime => int.TryParse(RegistryUtils.GetValue(SettingsKey, nameof(UpdateCheckTime), string.Empty), out var v) ? v : 1;

        /// <summary>
        /// Показывать окно с ошибкой получения html
        /// </summary>
        public static bool ShowHtmlExceptionMessage => GetBool(nameof(ShowHtmlExceptionMessage), true);

        private static bool GetBool(string name, bool defaultValue)
        {
            return bool.TryParse(RegistryUtils.GetValue(SettingsKey, name, string.Empty), out var v) ? v : defaultValue;
        }
    }
}

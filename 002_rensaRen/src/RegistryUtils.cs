using Microsoft.Win32;

namespace rensaRen
{
    /// <summary>
    /// Чтение настроек LanleTro из реестра (HKCU\LanleTro)
    /// </summary>
    public static class RegistryUtils
    {
        /// <summary>
        /// Раздел настроек LanleTro в HKCU
        /// </summary>
        public const string LanleTroKey = "LanleTro";

        /// <summary>
        /// Получить значение из раздела HKCU\LanleTro
        /// </summary>
        /// <param name="name">Имя значения</param>
        /// <param name="defaultValue">Значение, если в реестре его нет</param>
        public static string GetValue(string name, string defaultValue = "")
        {
            return GetValue(LanleTroKey, name, defaultValue);
        }

        /// <summary>
        /// Получить значение из подраздела HKCU
        /// </summary>
        /// <param name="subKey">Подраздел, например LanleTro\AutoUpdater</param>
        /// <param name="name">Имя значения</param>
        /// <param name="defaultValue">Значение, если в реестре его нет</param>
        public static string GetValue(string subKey, string name, string defaultValue)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                return key?.GetValue(name)?.ToString() ?? defaultValue;
            }
        }
    }
}

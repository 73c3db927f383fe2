using System;
using System.Globalization;
using Microsoft.Win32;

namespace LanleTroAPI
{
    /// <summary>Значения LanleTro в реестре пользователя (HKCU\LanleTro)</summary>
    public static class Regestry
    {
        private const string KeyName = "LanleTro";

        /// <summary>Значение из HKCU\LanleTro. Отсутствующее значение читается как пустая строка</summary>
        /// <param name="name">Имя значения</param>
        public static string GetValue(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                return key?.GetValue(name, string.Empty)?.ToString() ?? string.Empty;
            }
        }

        /// <summary>Значение из HKCU\LanleTro, приведенное к типу. Отсутствующее значение читается как default</summary>
        /// <param name="name">Имя значения</param>
        /// <typeparam name="T">Тип значения</typeparam>
        public static T GetValue<T>(string name)
        {
            var value = GetValue(name);
            if (string.IsNullOrEmpty(value))
                return default;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>Запись строкового значения в HKCU\LanleTro</summary>
        /// <param name="name">Имя значения</param>
        /// <param name="value">Значение</param>
        internal static void SetValue(string name, string value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                key?.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
            }
        }
    }
}

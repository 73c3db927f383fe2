using System;
using System.Collections;
using System.Linq;
using System.Management;

namespace rensaRen
{
    /// <summary>
    /// Данные компьютера для привязки лицензии
    /// </summary>
    public static class Registration
    {
        /// <summary>
        /// Жесткий диск
        /// </summary>
        public class HardDrive
        {
            /// <summary>
            /// Серийный номер
            /// </summary>
            public string SerialNo { get; set; }
        }

        /// <summary>
        /// Жесткие диски компьютера (WMI класс Win32_PhysicalMedia)
        /// </summary>
        /// <returns>Коллекция <see cref="HardDrive"/></returns>
        public static IEnumerable HdCollection()
        {
            var hdCollection = new ArrayList();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia"))
                {
                    foreach (var wmiHd in searcher.Get())
                    {
                        var serialNo = wmiHd["SerialNumber"]?.ToString().Trim();
                        if (!string.IsNullOrEmpty(serialNo))
                            hdCollection.Add(new HardDrive { SerialNo = serialNo });
                    }
                }
            }
            catch (NotImplementedException)
            {
                // Нет WMI (Mono): серийных номеров нет
            }

            return hdCollection;
        }

        /// <summary>
        /// Серийные номера жестких дисков одной строкой
        /// </summary>
        public static string GetHdSerialNumbersString()
        {
            return string.Join(";", HdCollection().Cast<HardDrive>().Select(hd => hd.SerialNo));
        }

        /// <summary>
        /// Совпадают ли серийные номера жестких дисков в ключе регистрации с дисками этого компьютера
        /// </summary>
        /// <param name="registrationKey">Ключ регистрации (зашифрованная строка серийных номеров)</param>
        public static bool IsMatchHdSerialNumbers(string registrationKey)
        {
            var hdSerialNumbers = GetHdSerialNumbersString();
            if (string.IsNullOrEmpty(registrationKey) || hdSerialNumbers.Length == 0)
                return false;
            try
            {
                return Crypto.Decrypt(registrationKey) == hdSerialNumbers;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Текущая дата для проверки сроков лицензий
        /// </summary>
        public static DateTime GetNowDate()
        {
            return DateTime.Now;
        }
    }
}

/*
 * Exposes four per-user values as static properties that read and write straight through Regestry,
 * so each get or set goes to the registry and nothing is cached here. UserId is stored as an
 * invariant-culture string.
 */
using System.Globalization;

namespace LanleTroAPI
{
    /// <summary>Данные пользователя, хранимые в реестре (HKCU\LanleTro)</summary>
    public static class Variables
    {
        /// <summary>Идентификатор пользователя (0 - не задан)</summary>
        public static int UserId
        {
            // A missing or empty value returns default(int), which is 0. A stored string that is
            // not a number makes the conversion throw.
            get => Regestry.GetValue<int>("UserId");
            set => Regestry.SetValue("UserId", value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Токен авторизации</summary>
        public static string UserAuthToken
        {
            get => Regestry.GetValue("UserAuthToken");
            set => Regestry.SetValue("UserAuthToken", value);
        }

        /// <summary>Зашифрованная информация о лицензионном статусе пользователя</summary>
        public static string UserInfoHash
        {
            get => Regestry.GetValue("UserInfoHash");
            set => Regestry.SetValue("UserInfoHash", value);
        }

        /// <summary>Email пользователя</summary>
        public static string UserEmail
        {
            get => Regestry.GetValue("email");
            set => Regestry.SetValue("email", value);
        }
    }
}

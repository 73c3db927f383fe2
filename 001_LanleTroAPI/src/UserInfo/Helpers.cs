/*
 * Picks a hardware address from the machine's network adapters and turns license-status responses
 * into an encrypted JSON string and back. Encryption serializes the DTO without indentation and
 * hands it to Crypto.Encrypt. Decryption passes the same key, salt, hash, iteration, vector and
 * size arguments to Crypto.Decrypt, so the two methods must change together or stored strings will
 * no longer round-trip. Failures are shown through ExceptionBox and returned as an empty string or
 * null instead of being thrown.
 */
using System;
using System.Net.NetworkInformation;
using JetBrains.Annotations;
using Newtonsoft.Json;
using LanleTroAPI.Windows;
using rensaRen;
using rensaRen.Web.Dto;
#pragma warning disable 1591

namespace LanleTroAPI.UserInfo
{
    internal static class Helpers
    {
        internal static string GetMacAddress()
        {
            var res = string.Empty;
            // ReSharper disable once RedundantAssignment
            var speed = -1L;
            // Keeps the adapter with the highest reported Speed whose address text has at least 12
            // characters; for adapters at 100 and 1000 the 1000 one wins, an equal speed keeps the
            // earlier one, and no qualifying adapter leaves the empty string.
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                var mac = nic.GetPhysicalAddress().ToString();
                if (nic.Speed > speed &&
                    !string.IsNullOrEmpty(mac) &&
                    mac.Length >= 12)
                {
                    speed = nic.Speed;
                    res = mac;
                }
            }

            return res;
        }

        internal static string EncryptUserInfo(UserInfoResponseDto userInfoResponse)
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(userInfoResponse, Formatting.None);
                return Crypto.Encrypt(jsonString, "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 3, "IV_PLACEHOLDER16", 256);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return string.Empty;
            }
        }

        [CanBeNull]
        internal static UserInfoResponseDto DecryptUserInfo(string userInfoHash)
        {
            if (string.IsNullOrEmpty(userInfoHash))
                return null;
            try
            {
                var jsonString = Crypto.Decrypt(
                    userInfoHash,
                    "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 3,
                    "IV_PLACEHOLDER16", 256);

                // On reading, Ignore means JSON nulls do not overwrite the DTO's default property
                // values.
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                // The as cast yields null rather than throwing if the result is not a
                // UserInfoResponseDto.
                return JsonConvert.DeserializeObject(jsonString, typeof(UserInfoResponseDto), settings) as UserInfoResponseDto;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
                return null;
            }
        }
    }
}

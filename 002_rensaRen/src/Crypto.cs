using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace rensaRen
{
    /// <summary>
    /// Шифрование строк (Rijndael, ключ из парольной фразы)
    /// </summary>
    public static class Crypto
    {
        private const string PassPhrase = "PASSPHRASE_PLACEHOLDER";
        private const string SaltValue = "SALT_PLACEHOLDER";
        private const string HashAlgorithm = "SHA1";
        private const int PasswordIterations = 3;
        private const string InitVector = "IV_PLACEHOLDER16";
        private const int KeySize = 256;

        /// <summary>
        /// Шифрование строки с параметрами LanleTro
        /// </summary>
        /// <param name="plainText">Строка для шифрования</param>
        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, PassPhrase, SaltValue, HashAlgorithm, PasswordIterations, InitVector, KeySize);
        }

        /// <summary>
        /// Расшифровка строки с параметрами LanleTro
        /// </summary>
        /// <param name="cipherText">Зашифрованная строка (Base64)</param>
        public static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, PassPhrase, SaltValue, HashAlgorithm, PasswordIterations, InitVector, KeySize);
        }

        /// <summary>
        /// Шифрование строки
        /// </summary>
        /// <param name="plainText">Строка для шифрования</param>
        /// <param name="passPhrase">Парольная фраза</param>
        /// <param name="saltValue">Соль</param>
        /// <param name="hashAlgorithm">Алгоритм хеширования для получения ключа (SHA1 или MD5)</param>
        /// <param name="passwordIterations">Количество итераций</param>
        /// <param name="initVector">Вектор инициализации (16 символов ASCII)</param>
        /// <param name="keySize">Размер ключа в битах (128, 192, 256)</param>
        /// <returns>Зашифрованная строка (Base64)</returns>
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm,
            int passwordIterations, string initVector, int keySize)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            using (var encryptor = CreateAlgorithm(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize).CreateEncryptor())
            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    cryptoStream.FlushFinalBlock();
                }

                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Расшифровка строки, зашифрованной <see cref="Encrypt(string, string, string, string, int, string, int)"/> с теми же параметрами
        /// </summary>
        /// <param name="cipherText">Зашифрованная строка (Base64)</param>
        /// <param name="passPhrase">Парольная фраза</param>
        /// <param name="saltValue">Соль</param>
        /// <param name="hashAlgorithm">Алгоритм хеширования для получения ключа (SHA1 или MD5)</param>
        /// <param name="passwordIterations">Количество итераций</param>
        /// <param name="initVector">Вектор инициализации (16 символов ASCII)</param>
        /// <param name="keySize">Размер ключа в битах (128, 192, 256)</param>
        /// <returns>Исходная строка</returns>
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm,
            int passwordIterations, string initVector, int keySize)
        {
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            using (var decryptor = CreateAlgorithm(passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize).CreateDecryptor())
            using (var memoryStream = new MemoryStream(cipherTextBytes))
            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            using (var reader = new StreamReader(cryptoStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm(string passPhrase, string saltValue, string hashAlgorithm,
            int passwordIterations, string initVector, int keySize)
        {
            using (var password = new PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(saltValue), hashAlgorithm, passwordIterations))
            {
                return new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    Key = password.GetBytes(keySize / 8),
                    IV = Encoding.ASCII.GetBytes(initVector)
                };
            }
        }
    }
}

/*
 * Encrypts strings with AES in CBC mode with PKCS7 padding under one static key, and reverses it.
 * Encrypt draws a fresh 16-byte IV on each call, writes the UTF-8 text through a CryptoStream and
 * returns Base64 of the IV followed by the ciphertext. Decrypt splits that same layout apart and
 * decrypts the rest. Null or empty input maps to an empty string both ways.
 */
using System;

using System.IO;

using System.Security.Cryptography;

using System.Text;
namespace Core.SaveSystem
{
    /// <summary>

    /// AES-шифрование строкового JSON.

    /// Ключ статический (внутри клиента, так что для реального продакшна - всё же надо серверную доставку брать).

    /// На каждый Encrypt создаётся случайный IV, который префиксится к шифротексту.

    /// Дешифратор разбирает префикс [IV][CipherText] и расшифровывает.

    /// </summary>

    public sealed class AesEncryptionService : IEncryptionService, IDisposable

    {

        // 24 байта (AES-192). Можно заменить своим.

        private const string KeyBase64 = "REPLACE+WITH+YOUR+OWN+KEY+BASE64";

        /// <summary>
        /// Parsed once for the type, so a malformed Base64 constant fails on first use of the
        /// class. Aes.Key also rejects any length other than 16, 24 or 32 bytes.
        /// </summary>
        private static readonly byte[] Key = Convert.FromBase64String(KeyBase64);



        // можно переиспользовать RNG для IV

        private readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();



        public string Encrypt(string plainText)

        {

            if (string.IsNullOrEmpty(plainText))

                return string.Empty;



            // Сгенерировать случайный IV

            byte[] iv = new byte[16];

            // A new random IV for each call makes equal plaintexts encrypt to different outputs.
            _rng.GetBytes(iv);



            using var aes = Aes.Create();

            aes.Key = Key;

            aes.IV = iv;

            aes.Mode = CipherMode.CBC;

            aes.Padding = PaddingMode.PKCS7;



            using var encryptor = aes.CreateEncryptor();

            using var ms = new MemoryStream();

            // This inner using block must close before ms.ToArray, because disposing the
            // CryptoStream flushes the final padded block.
            using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))

            using (var sw = new StreamWriter(cs, Encoding.UTF8))

            {

                sw.Write(plainText);

            }



            var cipher = ms.ToArray();



            // Префиксим IV в начало cipher

            byte[] result = new byte[iv.Length + cipher.Length];

            // Output layout is the IV then the ciphertext. A 5-byte text pads to one 16-byte
            // block, so the result is 32 bytes, which is 44 Base64 characters.
            Buffer.BlockCopy(iv, 0, result, 0, iv.Length);

            Buffer.BlockCopy(cipher, 0, result, iv.Length, cipher.Length);



            return Convert.ToBase64String(result);

        }



        public string Decrypt(string encryptedText)

        {

            if (string.IsNullOrEmpty(encryptedText))

                return string.Empty;



            // Input that is not Base64 throws FormatException here.
            byte[] allBytes = Convert.FromBase64String(encryptedText);

            // 17 bytes is the IV plus one byte, the smallest input accepted. Lengths that are not
            // whole blocks, or a wrong key, still fail later in ReadToEnd.
            if (allBytes.Length < 17)

                throw new ArgumentException("Неверный формат зашифрованных данных.");



            // Извлекаем IV (первые 16 байт)

            byte[] iv = new byte[16];

            byte[] cipher = new byte[allBytes.Length - 16];

            Buffer.BlockCopy(allBytes, 0, iv, 0, 16);

            Buffer.BlockCopy(allBytes, 16, cipher, 0, cipher.Length);



            using var aes = Aes.Create();

            aes.Key = Key;

            aes.IV = iv;

            aes.Mode = CipherMode.CBC;

            aes.Padding = PaddingMode.PKCS7;



            using var decryptor = aes.CreateDecryptor();

            using var ms = new MemoryStream(cipher);

            using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);

            using var sr = new StreamReader(cs, Encoding.UTF8);



            // Reading drives the decryption, so padding errors surface on this call.
            return sr.ReadToEnd();

        }



        public void Dispose() => _rng?.Dispose();

    }

}

/*
 * Stores objects in PlayerPrefs as Base64 text. SetObject serializes to JSON and encrypts with AES
 * under a fresh random IV written in front of the ciphertext; GetObject reverses those steps. The
 * key is derived again from AESPassword on each call, so AESPassword must hold the same value
 * before any read or write, and values written under a different password read back as default.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace EllaBex.SecureStorage
{
    /// <summary>
    /// Objects kept as JSON in PlayerPrefs, encrypted with AES under a key derived from AESPassword.
    /// </summary>
    public static class SecurePlayerPrefs
    {
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("EllaBex.SecurePlayerPrefs");

        /// <summary>
        /// When on, what is stored and read is logged.
        /// </summary>
        public static bool DebugMode { get; set; }

        public static string AESPassword { get; set; }

        public static void SetObject(string key, object value)
        {
            string json = JsonConvert.SerializeObject(value);
            if (DebugMode)
            {
                Debug.Log("SecurePlayerPrefs set " + key + ": " + json);
            }
            // PlayerPrefs keeps the value in memory until Save writes it to disk.
            PlayerPrefs.SetString(key, Encrypt(json));
        }

        /// <summary>
        /// Default when the key is missing or its value cannot be decrypted with this password.
        /// </summary>
        public static T GetObject<T>(string key)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return default;
            }
            try
            {
                string json = Decrypt(PlayerPrefs.GetString(key));
                if (DebugMode)
                {
                    Debug.Log("SecurePlayerPrefs get " + key + ": " + json);
                }
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is JsonException)
            {
                Debug.LogWarning("SecurePlayerPrefs could not read " + key + ": " + e.Message);
                return default;
            }
        }

        public static void DeletePlayerPrefs(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // PBKDF2 with SHA-256 and 10000 iterations yields 32 bytes, which selects AES-256; the
            // salt is fixed, so the same password always gives the same key.
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(AESPassword ?? "", salt, 10000, HashAlgorithmName.SHA256, 32);
            return aes;
        }

        private static string Encrypt(string plainText)
        {
            using Aes aes = CreateAes();
            aes.GenerateIV();
            using MemoryStream output = new MemoryStream();
            // The IV goes first so Decrypt can read it back: the stored bytes are the IV followed
            // by the encrypted text.
            output.Write(aes.IV, 0, aes.IV.Length);
            // Disposing the CryptoStream at the end of this block writes the final padded block,
            // so ToArray must come after the block.
            using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                crypto.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        private static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using Aes aes = CreateAes();
            // AES has a 128-bit block, so the first 16 bytes are the IV and everything after them
            // is the ciphertext passed to TransformFinalBlock.
            byte[] iv = new byte[aes.BlockSize / 8];
            Array.Copy(data, iv, iv.Length);
            aes.IV = iv;
            using ICryptoTransform decryptor = aes.CreateDecryptor();
            byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
            return Encoding.UTF8.GetString(plain);
        }
    }
}

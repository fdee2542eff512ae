// Stand-in for PlayerPrefsExtensions (Sabresaurus): SimpleEncryption, AES-CBC with a key and IV derived from this project's passphrase.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Sabresaurus.PlayerPrefsExtensions {
    public static class SimpleEncryption {
        const string Passphrase = "Assembly-CSharp save data; keep this constant or old saves stop loading";
        static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(Passphrase));
        static readonly byte[] iv = SHA256.HashData(Encoding.UTF8.GetBytes("iv|" + Passphrase)).AsSpan(0, 16).ToArray();

        public static string EncryptString(string plain) {
            using var aes = Aes.Create();
            aes.Key = key;
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), iv));
        }

        public static string DecryptString(string encrypted) {
            using var aes = Aes.Create();
            aes.Key = key;
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(encrypted), iv));
        }
    }
}

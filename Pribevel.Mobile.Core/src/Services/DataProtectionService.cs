/*
 * Turns a SecureString into AES-encrypted bytes and back. The 256-bit key is read from a file in
 * the configured data folder, and is generated from a random number generator the first time
 * either direction needs it. Protect uses a fresh IV on each call and puts it in front of the
 * cipher text. Unprotect splits off the first block-size bytes as the IV and decrypts the rest
 * with the same key. Replacing or deleting the key file makes earlier protected bytes
 * undecryptable.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Pribevel.Utils;
using Pribevel.Utils.Services;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Encrypts stored passwords with AES under a random key kept in the app's data folder. The
    /// protected bytes are the IV followed by the cipher text.
    /// </summary>
    public class DataProtectionService : IDataProtectionService
    {
        private const string KeyFileName = "data-protection.key";

        private readonly IAppConfiguration _appConfiguration;

        public DataProtectionService(IAppConfiguration appConfiguration)
        {
            _appConfiguration = appConfiguration;
        }

        public byte[] Protect(SecureString secureString)
        {
            // The password is encoded as UTF-8 for encryption, and Unprotect decodes UTF-8 back
            // into characters.
            var plain = Encoding.UTF8.GetBytes(ToPlainString(secureString));
            using (var aes = Aes.Create())
            {
                aes.Key = GetKey();
                // Because each call gets a new random IV, the same password protects to different
                // bytes every time.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    // Aes defaults to CBC mode with PKCS7 padding, so the cipher text is padded to
                    // a multiple of 16 bytes. For example, a 5-byte password gives 16 bytes of
                    // cipher text and a 32-byte result once the IV is added.
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    var result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return result;
                }
            }
        }

        public SecureString Unprotect(byte[] bytes)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = GetKey();
                // BlockSize is in bits, so AES's 128-bit block gives a 16-byte IV, the same length
                // Protect wrote.
                var iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(bytes, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(bytes, iv.Length, bytes.Length - iv.Length);
                    var result = new SecureString();
                    foreach (var c in Encoding.UTF8.GetString(plain))
                    {
                        result.AppendChar(c);
                    }
                    // The SecureString is made read-only so callers cannot alter the returned
                    // password.
                    result.MakeReadOnly();
                    return result;
                }
            }
        }

        /// <summary>
        /// Reads the key, creating it on first use.
        /// </summary>
        private byte[] GetKey()
        {
            var path = Path.Combine(_appConfiguration.DataFolder, KeyFileName);
            if (!File.Exists(path))
            {
                // A 32-byte key selects AES-256 when it is assigned to aes.Key.
                var key = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(key);
                }
                // This creates the data folder if it is missing and does nothing if it already
                // exists.
                Directory.CreateDirectory(_appConfiguration.DataFolder);
                File.WriteAllBytes(path, key);
            }
            // The key is read from disk on every call, so each Protect or Unprotect does file I/O.
            return File.ReadAllBytes(path);
        }

        private static string ToPlainString(SecureString secureString)
        {
            // This copies the characters into unmanaged memory. The finally block zeroes and frees
            // that memory even if the string conversion throws.
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}

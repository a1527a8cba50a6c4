// Stand-in for the maker's SquirrelsWPFObjects library (not available): Base64 and the
// per-user encryption (DPAPI) of stored values.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SquirrelsWPFObjects
{
    public class SquirrelsEncryption
    {
        public static string EncodeToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>Null when the text is not Base64.</summary>
        public static string DecodeFromBase64(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string EncryptString(string text)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text ?? ""), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>An empty string when the text can't be decrypted.</summary>
        public static string DecryptString(string encrypted)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}

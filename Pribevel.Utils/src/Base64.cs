using System;
using System.Text;

namespace Pribevel.Utils
{
    /// <summary>
    /// Base64 of a string's UTF-8 bytes, and back.
    /// </summary>
    public static class Base64
    {
        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static string Base64Decode(string base64EncodedData)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64EncodedData));
        }
    }
}

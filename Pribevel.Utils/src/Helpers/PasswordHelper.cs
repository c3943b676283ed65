/*
 * Converts SecureString contents to plain strings or byte arrays and back, and compares two secure
 * strings. Each unmanaged copy it makes is zero-filled and freed in a finally block.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Pribevel.Utils.Helpers
{
    /// <summary>
    /// Static utility methods for password manipulation and conversion to secure strings.
    /// </summary>
    public static class PasswordHelper
    {
        /// <summary>Convert SecureString to a standard string</summary>
        public static string SecureStringToString(SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // Runs after the return value has been built, so the unmanaged buffer is wiped
                // even on the success path.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>Convert SecureString into bytes (based on the char unicode value)</summary>
        public static byte[] ToBytes(SecureString value)
        {
            var bytes = new Byte[value.Length];
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToBSTR(value);
                for (int i = 0; i < value.Length; i++)
                {
                    // Each UTF-16 code unit is read at byte offset i*2 and narrowed to one byte,
                    // so 'A' gives 65; Convert.ToByte throws OverflowException for a character
                    // code above 255.
                    bytes[i] = Convert.ToByte(Marshal.ReadInt16(valuePtr, i * 2));
                }
            }
            finally
            {
                Marshal.ZeroFreeBSTR(valuePtr);
            }

            return bytes;
        }

        /// <summary>Create a new immutable SecureString from a bytes array.</summary>
        public static SecureString FromBytes(byte[] bytes)
        {
            var secureString = new SecureString();

            foreach (byte b in bytes)
            {
                // Each byte becomes the character with the same code, so {65, 98} yields "Ab" and
                // this reverses ToBytes for codes 0 to 255.
                secureString.AppendChar((char)b);
            }

            // After this call, callers can no longer append to or change the returned string.
            secureString.MakeReadOnly();

            return secureString;
        }

        /// <summary>Compares two secure strings for equality.</summary>
        public static bool SecureStringsEqual(SecureString ss1, SecureString ss2)
        {
            IntPtr bstr1 = IntPtr.Zero, bstr2 = IntPtr.Zero;
            try
            {
                bstr1 = Marshal.SecureStringToBSTR(ss1);
                bstr2 = Marshal.SecureStringToBSTR(ss2);
                int length1 = Marshal.ReadInt32(bstr1, -4); /* this is cheating */
                int length2 = Marshal.ReadInt32(bstr2, -4); /* .NET won’t tell me */
                // The prefix read at offset -4 is the BSTR length in bytes, so the loop compares
                // the raw UTF-16 bytes; two characters mean four bytes compared.
                if (length1 == length2)
                {
                    for (int x = 0; x < length1; ++x)
                    {
                        byte b1 = Marshal.ReadByte(bstr1, x);
                        byte b2 = Marshal.ReadByte(bstr2, x);

                        if (b1 != b2) return false;
                    }
                }
                else return false;
                return true;
            }
            catch (Exception)
            {
                // Any exception raised during conversion or reading is reported as "not equal"
                // instead of propagating.
                return false;
            }
            finally
            {
                // Each buffer is freed only if its conversion got as far as returning a pointer,
                // because a failure can leave either pointer at zero.
                if (bstr2 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr2);
                if (bstr1 != IntPtr.Zero) Marshal.ZeroFreeBSTR(bstr1);
            }
        }
    }
}

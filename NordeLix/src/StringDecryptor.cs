using System;

namespace NordeLix
{
    /// <summary>
    /// The source hides some of its strings (ToCalendar's item names) behind this call. They are
    /// not decoded here and no plain text takes their place: every call throws.
    /// </summary>
    public static class StringDecryptor
    {
        public static string ENCRYPT(byte[] data, byte[] key)
        {
            throw new NotSupportedException("The source hides this string; it is not decoded.");
        }
    }
}

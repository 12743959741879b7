using System;
using System.Security.Cryptography;
using System.Text;

namespace Sterlingware.Silverlight
{
    public static class SHA
    {
        // Lowercase hex SHA-1 of the UTF-8 text
        public static string GetHash(string text)
        {
            return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}

using System.Security.Cryptography;
using System.Text;

namespace Syretro.Common.Cryptography
{
    public static class HashesEvaluator
    {
        /// <summary>
        /// The MD5 of the text's UTF-8 bytes as 32 lower-case hex digits.
        /// </summary>
        public static string GetMD5HashString(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var result = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    result.Append(b.ToString("x2"));
                return result.ToString();
            }
        }
    }
}

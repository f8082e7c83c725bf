using System;

namespace Localization
{
    /// <summary>
    /// The program's string table is not shipped, so no string can be read from it: every read
    /// throws, and CultureResourceResolver, and with it Texts' culture lookup, fails.
    /// </summary>
    internal static class ResourceStrings
    {
        public static string GetString(int id)
        {
            throw new NotSupportedException("The string table is not shipped.");
        }
    }
}

/*
 * Finds a culture code for which the assembly holds a matching manifest resource, trying the
 * request as given and then a shorter or longer form.
 */
using System.Linq;
using System.Reflection;

namespace Localization
{
    internal class CultureResourceResolver
    {
        public static string ResolveResourceCulture(string culture, string resourcePrefix, Assembly assembly)
        {
            // Lower-casing here means every resource-name comparison below uses the lowered
            // culture.
            string locale = culture.ToLower();
            // Returned when nothing matches, including for cultures whose length is neither two
            // nor five.
            string result = ResourceStrings.GetString(3842);
            string[] names = assembly.GetManifestResourceNames();
            if (locale.Length == 5)
            {
                locale = locale.Replace(ResourceStrings.GetString(5753), ResourceStrings.GetString(3752)).ToLower();
                string resourceName = string.Format(ResourceStrings.GetString(5756), resourcePrefix, locale);
                if (names.Contains(resourceName))
                {
                    result = locale;
                } 
                else
                {
                    // Reached only when the full five-character culture has no resource, so its
                    // first two characters are tried instead.
                    var localeNoCountry = locale.Substring(0, 2);
                    resourceName = string.Format(ResourceStrings.GetString(5756), resourcePrefix, localeNoCountry);
                    if (names.Contains(resourceName))
                    {
                        result = localeNoCountry;
                    }
                }
            }
            else if (locale.Length == 2)
            {
                string resourceName = string.Format(ResourceStrings.GetString(5756), resourcePrefix, locale);
                if (names.Contains(resourceName))
                {
                    result = locale;
                }
                else
                {
                    // The first resource, in manifest order, whose name without the prefix pattern
                    // starts with the requested two characters supplies a five-character culture.
                    foreach (string name in names)
                    {
                        string resourceLocale = name.Replace(string.Format(ResourceStrings.GetString(5779), resourcePrefix), string.Empty);
                        if (resourceLocale.Substring(0, 2) == locale)
                        {
                            result = resourceLocale.Substring(0, 5);
                            break;
                        }
                    }
                }
            }
            return result;
        }
    }
}

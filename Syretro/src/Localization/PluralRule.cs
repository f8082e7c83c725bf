/*
 * Picks a plural form index from the current Settings.Localization and uses it to look up
 * formatted strings on Texts by reflection. GetPluralForm maps the language name to a PluralForms
 * rule and the count to an index. The two string methods then scan Texts' public instance
 * properties that carry IgnoreAttribute and keep those whose name contains that index as a digit.
 * Each call reads Settings.Current, so the first call may load the settings file.
 */
using Syretro.Localization;
using System.Linq;
using System.Reflection;

namespace Syretro.Localization
{
    public class PluralRule
    {
        #region public methods

        /// <summary>
        /// Gets the plural form by its value
        /// </summary>
        public static int GetPluralForm(int itemsCount)
        {
            // Languages not listed below keep this rule and fall to the default case, giving index
            // 0 for every count.
            var form = PluralForms.CMPluralRuleUnknown;

            // Names are compared exactly, trailing dot included, so the stored Localization value
            // must match these strings character for character.
            if (Settings.Current.Localization == "Bulgarian."
                || Settings.Current.Localization == "Danish"
                || Settings.Current.Localization == "English"
                || Settings.Current.Localization == "German")
            {
                form = PluralForms.CMPluralRule1;
            }
            else if (Settings.Current.Localization == "Romanian."
                || Settings.Current.Localization == "Russian")
            {
                form = PluralForms.CMPluralRule7;
            }
            else if (Settings.Current.Localization == "French"
                || Settings.Current.Localization == "Italian")
            {
                form = PluralForms.CMPluralRule2;
            }
            else if (Settings.Current.Localization == "BrazilianPortuguese.")
            {
                form = PluralForms.CMPluralRule0;
            }
            else if (Settings.Current.Localization == "Slovak")
            {
                form = PluralForms.CMPluralRule9;
            }

            int plural = 0;

            switch(form)
            {
                case PluralForms.CMPluralRule0:
                    plural = 0;
                    break;
                case PluralForms.CMPluralRule1:
                    // Exactly 1 gives 0; every other count, such as 0, 2 or 5, gives 1.
                    plural = itemsCount == 1 ? 0 : 1;
                    break;
                case PluralForms.CMPluralRule2:
                    // Counts 0 and 1 share form 0, and only counts above 1 give 1.
                    plural = itemsCount > 1 ? 1 : 0;
                    break;
                case PluralForms.CMPluralRule7:
                    // Three forms decided by the last digits: 21 gives 0, but 11 gives 2; 23 gives
                    // 1, while 13 gives 2 because its last two digits fall in 10..19; 25 gives 2.
                    plural = ((itemsCount % 10 == 1) && (itemsCount % 100 != 11)) ? 0 : (itemsCount % 10 >= 2 && itemsCount % 10 <= 4 && (itemsCount % 100 < 10 || itemsCount % 100 >= 20)) ? 1 : 2;
                    break;
                case PluralForms.CMPluralRule9:
                    // Uses the whole count, not its last digit: 1 gives 0, 2 to 4 give 1, and 0, 5
                    // or 22 give 2.
                    plural = itemsCount == 1 ? 0 : ((itemsCount >= 2) && (itemsCount <= 4)) ? 1 : 2;
                    break;
                default:
                    break;
            }

            return plural;
        }

        /// <summary>
        /// Gets the plural string from the resources for string keys
        /// </summary>
        public static string GetPluralStringForDays(int itemsCount, bool useDays = true, bool useHours = false)
        {
            int form = PluralRule.GetPluralForm(itemsCount);
            string innerText = "";
            string outerText = "";

            // Scans every public instance property of Texts. The unit flags pick the inner text:
            // hours the seconds texts, days (the default) the minutes texts.
            foreach (PropertyInfo pi in typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ignoreAttributes = pi.GetCustomAttributes(typeof(IgnoreAttribute), false);
                var localeTypeAttribute = pi.GetCustomAttributes(typeof(LocalisationTypeAttribute), false);

                if (ignoreAttributes.Any())
                {
                    var ignoreAttribute = ignoreAttributes[0] as IgnoreAttribute;
                    LocalisationTypeAttribute localeType = localeTypeAttribute.Any() ? localeTypeAttribute[0] as LocalisationTypeAttribute : null;
                    if (ignoreAttribute != null)
                    {
                        // A property needs the InnerText flag and a locale type matching the
                        // chosen unit; properties without a LocalisationTypeAttribute never
                        // qualify as inner text.
                        if (ignoreAttribute.InnerText && localeType != null && localeType.LocaleType == (useHours ? LocalizationTypes.Second : LocalizationTypes.Minute))
                        {
                            // Matching is by substring of the property name, so form 1 matches any
                            // name containing the digit 1; if several properties match, the last
                            // one visited wins.
                            if (pi.Name.Contains(string.Format("{0}", form)))
                            {
                                innerText = pi.GetValue(Texts.Current, null).ToString();
                            }
                        }
                        // Outer texts are chosen only by the flag and the form, whatever their
                        // locale type.
                        if (ignoreAttribute.OuterText)
                        {
                            if (pi.Name.Contains(string.Format("{0}", form)))
                            {
                               outerText = pi.GetValue(Texts.Current, null).ToString();
                            }
                        }
                    }
                }
            }

            // The count fills {0} of the inner text, which then fills {0} of the outer text. With
            // "{0} minutes" and "in {0}", 5 gives "in 5 minutes". If nothing matched, the result
            // is empty.
            innerText = string.Format(innerText, itemsCount);
            outerText = string.Format(outerText, innerText);

            return outerText;
        }

        /// <summary>
        /// Gets the plural string from the resources
        /// </summary>
        public static string GetFileFolderPluralForm(int itemsCount, LocalizationTypes type)
        {
            int form = PluralRule.GetPluralForm(itemsCount);

            foreach (PropertyInfo pi in typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ignoreAttributes = pi.GetCustomAttributes(typeof(IgnoreAttribute), false);
                var localeTypeAttribute = pi.GetCustomAttributes(typeof(LocalisationTypeAttribute), false);

                if (ignoreAttributes.Any())
                {
                    LocalisationTypeAttribute localeType = localeTypeAttribute.Any() ? localeTypeAttribute[0] as LocalisationTypeAttribute : null;
                    if (localeType != null)
                    {
                        if (localeType.LocaleType == type)
                        {
                            // Returns the first property, in reflection order, whose locale type
                            // and name match, formatted with the count as {0}; otherwise it falls
                            // through to an empty string.
                            if (pi.Name.Contains(string.Format("{0}", form)))
                            {
                                string text = pi.GetValue(Texts.Current, null).ToString();
                                return string.Format(text, itemsCount);
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        #endregion public methods
    }
}

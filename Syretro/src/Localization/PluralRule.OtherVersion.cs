/*
 * Maps an item count to a plural-form index for the current language setting, then uses that index
 * to pick localized format strings from the Texts properties by reflection. Both string methods
 * call GetPluralForm first. They then scan the public instance properties of Texts that carry
 * IgnoreAttribute and match those whose names contain the index wrapped in underscores, such as
 * _1_. LocalisationTypeAttribute narrows the match to a unit such as file, folder, second or
 * minute.
 */
using System.Linq;
using System.Reflection;

namespace Syretro.Localization
{
    public class PluralRule
    {
        /// <summary>
        /// Returns 0, 1 or 2; any language not listed here uses the single form and always gets 0.
        /// </summary>
        public static int GetPluralForm(int itemsCount)
        {
            PluralForms form = PluralForms.CMPluralRule0;
            if (Settings.Current.Localization == "pl" || Settings.Current.Localization == "ru" ||
                Settings.Current.Localization == "uk")
            {
                form = PluralForms.CMPluralRule7;
            }
            else if (Settings.Current.Localization == "nn" || Settings.Current.Localization == "nb")
            {
                form = PluralForms.CMPluralRule1;
            }
            else if (Settings.Current.Localization == "pt" || Settings.Current.Localization == "pt-br")
            {
                form = PluralForms.CMPluralRule2;
            }
            else if (Settings.Current.Localization == "cs" || Settings.Current.Localization == "sk")
            {
                form = PluralForms.CMPluralRule9;
            }
            else if (Settings.Current.Localization == "fr")
            {
                form = PluralForms.CMPluralRule2;
            }

            int res = 0;
            switch (form)
            {
                case PluralForms.CMPluralRule0:
                    res = 0; break;
                case PluralForms.CMPluralRule1:
                    // Index 0 is only for exactly one, and zero and larger counts get 1.
                    res = itemsCount == 1 ? 0 : 1; break;
                case PluralForms.CMPluralRule2:
                    // Zero and one share index 0, and only counts above one get 1.
                    res = (itemsCount > 1 ? 1 : 0); break;
                case PluralForms.CMPluralRule7:
                    // Gives 0 for counts ending in 1 but not 11, so 21 gives 0. Gives 1 for counts
                    // ending in 2 to 4 outside 12 to 14, so 22 gives 1 and 12 gives 2. Everything
                    // else gives 2, including 0 and 111.
                    res = (!(itemsCount % 10 == 1 && itemsCount % 100 != 11) ? (!(itemsCount % 10 >= 2 && itemsCount % 10 <= 4 && ((itemsCount % 100 < 12) || (itemsCount % 100 > 14))) ? 2 : 1) : 0); break;
                case PluralForms.CMPluralRule9:
                    // One gives 0, two to four give 1, and zero or five and up give 2.
                    res = (itemsCount == 1 ? 0 : (itemsCount >= 2 && itemsCount <= 4 ? 1 : 2)); break;
            }

            return res;
        }

        public static string GetPluralStringForDays(int itemsCount, bool useDays = true, bool useHours = false)
        {
            int localForm = GetPluralForm(itemsCount);
            string InnerText = "";
            string OuterText = "";
            // The loop never breaks on a match, so when several properties fit, the last one in
            // reflection order wins.
            foreach (var prop in typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ignoreAttr = prop.GetCustomAttributes(typeof(IgnoreAttribute), false);
                var localeTypeAttribute = prop.GetCustomAttributes(typeof(LocalisationTypeAttribute), false);
                if (ignoreAttr.Any())
                {
                    var currentAttr = ignoreAttr[0] as IgnoreAttribute;
                    var currentLocalizAttr = localeTypeAttribute.Any() ? localeTypeAttribute[0] as LocalisationTypeAttribute : null;
                    if (currentAttr != null)
                    {
                        // The unit flags pick the inner text: hours the seconds texts, days
                        // the minutes texts.
                        if (currentAttr.InnerText && currentLocalizAttr != null && currentLocalizAttr.LocaleType == (useHours ? LocalizationTypes.Second : LocalizationTypes.Minute))
                        {
                            if (prop.Name.Contains(string.Format("_{0}_", localForm)))
                            {
                                InnerText = prop.GetValue(Texts.Current, null).ToString();
                            }
                        }
                        // Outer texts are filtered only by plural index, not by unit.
                        if (currentAttr.OuterText)
                        {
                            if (prop.Name.Contains(string.Format("_{0}_", localForm)))
                            {
                                OuterText = prop.GetValue(Texts.Current, null).ToString();
                            }
                        }
                    }
                }
            }
            // The count goes into the inner text, and the finished inner text fills the outer one.
            // If nothing matched, both stay empty and the result is an empty string.
            InnerText = string.Format(InnerText, itemsCount);

            OuterText = string.Format(OuterText, InnerText);

            return OuterText;
        }

        public static string GetFileFolderPluralForm(int itemsCount, LocalizationTypes type)
        {
            int localForm = GetPluralForm(itemsCount);

            foreach (var prop in typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ignoreAttr = prop.GetCustomAttributes(typeof(IgnoreAttribute), false);
                var localeTypeAttribute = prop.GetCustomAttributes(typeof(LocalisationTypeAttribute), false);
                if (ignoreAttr.Any())
                {
                    var currentLocalizAttr = localeTypeAttribute.Any() ? localeTypeAttribute[0] as LocalisationTypeAttribute : null;
                    if (currentLocalizAttr != null)
                    {
                        if (currentLocalizAttr.LocaleType == type)
                        {
                            if (prop.Name.Contains(string.Format("_{0}_", localForm)))
                            {
                                // The first property whose unit and plural index both match is
                                // returned, formatted with the count.
                                return string.Format((prop.GetValue(Texts.Current, null) as string), itemsCount);
                            }
                        }
                    }
                }
            }

            // Callers get an empty string when no property matches the unit and index.
            return string.Empty;
        }
    }
}

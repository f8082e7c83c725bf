/*
 * Loads the application's user-interface strings from an XML resource embedded in the assembly and
 * exposes them through one lazily created shared instance. The first read of Current calls
 * LoadLocalization, which picks a culture name from the settings, deserializes the matching
 * embedded XML into a new Texts object and stores it in the static field. It then rewrites each
 * public string property not marked Ignore, replacing every {0} with a double quote. Ignore-marked
 * properties keep their placeholders, and the list property is left as read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;


namespace Syretro.Localization
{
    public class Texts
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object it fills
        /// from the XML.
        /// </summary>
        public Texts() { }

        /// <summary>
        /// Null until Current is first read; LoadLocalization replaces it with a whole new object
        /// each time it runs.
        /// </summary>
        static Texts _current;
        public static Texts Current
        {
            get
            {
                if (_current != null)
                    return _current;

                // LoadLocalization overwrites this empty instance, so Current returns the
                // deserialized object, not this one.
                _current = new Texts();
                LoadLocalization();

                return _current;
            }
        }

        /// <summary>
        /// Calling this again rebuilds _current from scratch; references taken earlier from Current
        /// still point at the previous object.
        /// </summary>
        public static void LoadLocalization()
        {
            // The resolved name must match an embedded resource name built below, or no stream is
            // found.
            string localizationName = global::Localization.CultureResourceResolver.ResolveResourceCulture(Settings.Current.Localization, "EngUS", Assembly.GetAssembly(typeof(Texts)));

            Trace.TraceInformation("Local that we will be using: {0}", localizationName);

            System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(Texts));
            // The resource name is the namespace plus the culture name, e.g. "EngUS" gives
            // "Syretro.Localization.EngUS.xml".
            string localizationPath = string.Format("Syretro.Localization.{0}.xml", localizationName);
            // GetManifestResourceStream returns null when no resource has that name.
            System.IO.Stream file = Assembly.GetAssembly(typeof(Texts)).GetManifestResourceStream(localizationPath);

            _current = reader.Deserialize(file) as Texts;
            file.Close();


            // Only public instance properties are visited, so the static Current is never touched.
            foreach (PropertyInfo property in typeof(Texts).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                //Ignore properries with non localization place attribute
                if (property.GetCustomAttributes(typeof(IgnoreAttribute), false).Any() == true)
                    continue;

                // TimeLeftStrings is skipped here; every other property that reaches this check is
                // a String.
                if (property.PropertyType != typeof(List<string>))
                {
                    // A property missing from the XML stays null, and ToString then throws here,
                    // so each locale file must supply every non-ignored string.
                    string text = property.GetValue(_current, null).ToString();
                    // Every {0} becomes a double quote, e.g. 'Delete {0}report{0}?' turns into
                    // 'Delete "report"?'. An index above 0 or an unpaired brace throws
                    // FormatException, and doubled braces come out single.
                    property.SetValue(_current, String.Format(text, "\""), null);
                }
            }
        }

        /// <summary>
        /// Properties without [Ignore] go through the quote substitution in LoadLocalization, so a
        /// {0} in their XML text ends up as a double quote.
        /// </summary>
        public String SureToQuit { get; set; }
        public String DefaultBrowserIsNotSet { get; set; }
        public String PrivacyPolicy { get; set; }
        public String TermsOfService { get; set; }
        public String Accept { get; set; }
        public String ContinuingZenmeLioProducts { get; set; }
        public String ZenmeLioUpdatedPrivacyPolicyTermsService { get; set; }
        public String ReadTermsOfService { get; set; }
        public String ReadPrivacyPolicy { get; set; }
        public String MainWindowTitle { get; set; }
        public String MainWindowTitleCaps { get; set; }
        public String MainView_SendFilesSecurely { get; set; }
        public String MainView_DropFiles { get; set; }
        public String MainView_DropZone_AddFile { get; set; }
        public String MainView_DropZone_AddForder { get; set; }
        public String MainView_DecryptedFile_Save_Title { get; set; }
        public String MainView_DecryptedFile_Save_Text { get; set; }
        public String IconView_Password { get; set; }
        public String IconView_PasswordShow { get; set; }
        public String IconView_PasswordHide { get; set; }
        public String IconView_Hint { get; set; }
        public String DecryptView_Hint { get; set; }
        public String Button_Encrypt { get; set; }
        public String Button_Decrypt { get; set; }
        public String Button_Cancel { get; set; }
        public String Button_StartOver { get; set; }
        public String Button_Stop { get; set; }
        public String Button_Save { get; set; }
        public String Button_OK { get; set; }
        public String Button_OpenFolder { get; set; }
        public String Button_AddFiles { get; set; }
        public String Button_Restore { get; set; }
        public String Button_Leave { get; set; }
        public String Size_Zero { get; set; }
        public String Size_B { get; set; }
        public String Size_KB { get; set; }
        public String Size_MB { get; set; }
        public String Size_GB { get; set; }
        public String Encrypt { get; set; }
        public String Decrypt { get; set; }
        public String Message_AddFile_Warning { get; set; }
        public String Message_Copy_Save_Error { get; set; }
        public String MessboxWindowDontHaveAPermission { get; set; }
        public String ExitMessage { get; set; }
        /// <summary>
        /// Keeps its {0} (the file name): RestoreMessage is formatted with it after loading.
        /// </summary>
        [Ignore]
        public String RestoreMessage { get; set; }
        /// <summary>
        /// This and the next two messages skip the quote substitution and keep their placeholders
        /// exactly as read from the XML.
        /// </summary>
        [Ignore]
        public String Message_Error_FileIssue_Deleted { get; set; }
        [Ignore]
        public String Message_Error_Crypto_FileIssue_Deleted { get; set; }
        [Ignore]
        public String Message_Error_NoFreeSpace { get; set; }
        public String Message_Error_All_FileIssue_Deleted { get; set; }
        public String Message_Button_ContinueEncryption { get; set; }
        public String Message_Button_CancelEncryption { get; set; }
        public String Message_Button_ContinueDecryption { get; set; }
        public String Message_Button_CancelDecryption { get; set; }

        /// <summary>
        /// All plural forms are [Ignore], so their text is kept as read; LocalisationType marks
        /// these three as File entries and the next three as Folder.
        /// </summary>
        [Ignore]
        [LocalisationType(LocaleType=LocalizationTypes.File)]
        public String FilesDescription_PluralForm0 { get; set; }
        [LocalisationType(LocaleType=LocalizationTypes.File)]
        [Ignore]
        public String FilesDescription_PluralForm1 { get; set; }
        [LocalisationType(LocaleType=LocalizationTypes.File)]
        [Ignore]
        public String FilesDescription_PluralForm2 { get; set; }

        [Ignore]
        [LocalisationType(LocaleType=LocalizationTypes.Folder)]
        public String FolderDescription_PluralForm0 { get; set; }
        [LocalisationType(LocaleType=LocalizationTypes.Folder)]
        [Ignore]
        public String FolderDescription_PluralForm1 { get; set; }
        [LocalisationType(LocaleType=LocalizationTypes.Folder)]
        [Ignore]
        public String FolderDescription_PluralForm2 { get; set; }
        [Ignore]
        public String FilesAndFolder { get; set; }

        /// <summary>
        /// LoadLocalization checks only that an IgnoreAttribute is present, not its OuterText or
        /// InnerText setting, so every ETA string is skipped alike.
        /// </summary>
        [Ignore(OuterText=true)]
        public String ETA_PluralForm0 { get; set; }
        [Ignore(OuterText=true)]
        public String ETA_PluralForm1 { get; set; }
        [Ignore(OuterText=true)]
        public String ETA_PluralForm2 { get; set; }
        [LocalisationType(LocaleType=LocalizationTypes.Second)]
        [Ignore(InnerText=true)]
        public String ETA_Seconds_PluralForm0 { get; set; }
        [Ignore(InnerText=true)]
        [LocalisationType(LocaleType=LocalizationTypes.Second)]
        public String ETA_Seconds_PluralForm1 { get; set; }
        [LocalisationType(LocaleType=LocalizationTypes.Second)]
        [Ignore(InnerText=true)]
        public String ETA_Seconds_PluralForm2 { get; set; }
        [Ignore(InnerText=true)]
        [LocalisationType(LocaleType=LocalizationTypes.Minute)]
        public String ETA_Minutes_PluralForm0 { get; set; }
        [Ignore(InnerText=true)]
        [LocalisationType(LocaleType=LocalizationTypes.Minute)]
        public String ETA_Minutes_PluralForm1 { get; set; }
        [Ignore(InnerText=true)]
        [LocalisationType(LocaleType=LocalizationTypes.Minute)]
        public String ETA_Minutes_PluralForm2 { get; set; }

        /// <summary>
        /// The serializer reads this list from an element named TimeLeftStrings; its items are
        /// never formatted.
        /// </summary>
        [System.Xml.Serialization.XmlArray("TimeLeftStrings")]
        public List<string> TimeLeftStrings { get; set; }

        // - Giveaway
        public String Giveaway_Title { get; set; }
        /// <summary>
        /// Not [Ignore], so any {0} here is turned into a double quote at load.
        /// </summary>
        public String Giveaway_Text { get; set; }
        public String Giveaway_Button { get; set; }
    }
}

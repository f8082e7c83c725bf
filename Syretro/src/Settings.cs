/*
 * Keeps one lazily loaded Settings instance that is read from and saved to an XML file. The first
 * read of Current calls Load, which either deserializes the file or creates defaults and saves
 * them. In both cases the saver that was used is kept in CurrentSaver for later calls to Save.
 * Saving also makes the saved object the current one.
 */
using System.Xml.Serialization;
using Syretro.Common.Serialization;

namespace Syretro
{
    public class Settings
    {
        #region Private Members

        //We will make sure that the settings are constructed only through Initialize
        private Settings()
        {
            this.Localization = "Bulgarian.";
            this.ShowWelcomeScreen = true;
            this.ShowGdprWelcome = true;
        }

        public bool Save(SettingsSaverBase saver = null)
        {
            // The instance becomes Current before saving, even if no saver exists or saving fails;
            // a call with no saver returns false.
            _current = this;

            if (saver == null)
            {
                saver = this.CurrentSaver;
            }
            return saver != null && saver.SaveSettings(this);
        }

        private static void Load()
        {
            XmlFileSettingsSaver saver = XmlFileSettingsSaverFactory.Create(SettingFileName);
            var settingsObject = saver.LoadSettings(typeof(Settings)) as Settings;
            if (settingsObject == null)
            {
                //First time - Load defaults...
                settingsObject = new Settings();
                // The file does not exist yet or could not be read as Settings, so these defaults
                // are written out. Unlike the constructor's default, the GDP consent flag starts
                // off here.
                settingsObject.ShowGdprWelcome = false;
                settingsObject.Save(saver);
            }
            else
            {
                _current = settingsObject;
            }
            // Remembers the saver so that a later Save() with no argument writes to the same file.
            settingsObject.CurrentSaver = saver;
        }

        [XmlIgnore]
        public SettingsSaverBase CurrentSaver; //There might be more than 1 storage mechanism, we prevent the client from encapsulating decision of how they are stored
        private static Settings _current = null;
        [XmlIgnore]
        public static string SettingFileName = "SyretroSettings.xml";

        private string _localization;
        private bool _showWelcomeScreen;
        private bool _showGdprWelcome;

        #endregion Private Memebers

        #region properties 

        #region UnhandledExceptionReporter static properties

        [XmlIgnore]
        public static string AppName
        {
            get
            {
                return App.Name;
            }
        }

        #endregion
 
        //Singleton requirement
        public static Settings Current
        {
            get
            {
                if (_current != null)
                {
                    return _current;
                }
                Load();
                if (_current == null)
                {
                    return new Settings();
                }
                return _current;
            }
        }

        [XmlIgnore] //No need to save the version in runtime
        public static string Version
        {
            get
            {
                return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(3);
            }
        }

        public string Localization
        {
            get { return _localization; }
            set { _localization = value; }
        }
  
        public bool ShowGdprWelcome
        {
            get { return _showGdprWelcome; }
            set { _showGdprWelcome = value; }
        }

        public bool ShowWelcomeScreen
        {
            get { return _showWelcomeScreen; }
            set { _showWelcomeScreen = value; }
        }

        #endregion
    }

}

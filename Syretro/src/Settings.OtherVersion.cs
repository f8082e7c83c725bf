/*
 * Holds the user settings, a localization code and a welcome-screen flag, as a lazily loaded
 * shared instance stored in Settings.xml under the standard app path. The first read of Current
 * calls LoadSettings, which loads through a saver made by XmlFileSettingsSaverFactory for that
 * file. If nothing comes back, it creates defaults and saves them, and saving also makes them
 * current. Either way the saver is kept in CurrentSaver, so a later Save() with no argument writes
 * to the same file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Syretro.Common.ManagedProgram;
using Syretro.Common.Serialization;

namespace Syretro
{
    public class Settings
    {
        [XmlIgnore()]
        public SettingsSaverBase CurrentSaver;

        [XmlIgnore()]
        public static string SettingFileName = Path.Combine(SettingsSaverBase.StandardAppPath,
            "Settings.xml");
        static Settings _current;
        private Settings()
        {
            Localization = "eng";
            ShowWelcomeScreen = true;
        }

        public static Settings Current { 
            get {
                if(_current != null)
                    return _current;
                LoadSettings();
                if(_current == null)
                   return new Settings(); 
                return _current;
                
            }
        }

        public string Localization { get; set; }
        public bool ShowWelcomeScreen { get; set; }
       
        #region Additional stuff

        [XmlIgnore()]
        public static string AppName
        {
            get { return "Syretro"; }
        }

        [XmlIgnore()]
        public static string Version
        {
            get
            {
               return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(4);
            }
        }

        #endregion

        static void LoadSettings()
        {
            var fileStorage = XmlFileSettingsSaverFactory.Create(SettingFileName);
            var loadedSettings = fileStorage.LoadSettings(typeof(Settings)) as Settings;
            if (loadedSettings == null)
            {
                loadedSettings = new Settings();
                loadedSettings.Save(fileStorage);
            }
            else
            {
                _current = loadedSettings;
            }
            loadedSettings.CurrentSaver = fileStorage;
        }

        public bool Save(SettingsSaverBase saver = null)
        {
            // The instance becomes current before any save is tried, so it stays current even when
            // there is no saver and false is returned.
            _current = this;
            if(saver == null)
                   saver = CurrentSaver;
            if(saver != null)
             return saver.SaveSettings(this);
            return false;
        }



    }
}

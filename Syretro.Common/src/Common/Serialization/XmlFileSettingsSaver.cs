/*
 * Stores one settings object as XML at a fixed path. SaveSettings serializes with the object's
 * runtime type and returns false on any exception. LoadSettings deserializes with the type the
 * caller passes, so a round trip needs both types to match.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Syretro.Common.Serialization
{
    /// <summary>
    /// Stores settings in one XML file through XmlSerializer; a missing or broken file loads as
    /// null.
    /// </summary>
    public class XmlFileSettingsSaver : SettingsSaverBase
    {
        private readonly string _filePath;

        public XmlFileSettingsSaver(string filePath)
        {
            _filePath = filePath;
        }

        public override bool SaveSettings(object settings)
        {
            try
            {
                // The parent folder is created first so that a save into a folder that does not
                // exist yet succeeds; File.Create then truncates any earlier file.
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
                using (var stream = File.Create(_filePath))
                    new XmlSerializer(settings.GetType()).Serialize(stream, settings);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override object LoadSettings(Type settingsType)
        {
            if (!File.Exists(_filePath))
                return null;
            try
            {
                using (var stream = File.OpenRead(_filePath))
                    return new XmlSerializer(settingsType).Deserialize(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

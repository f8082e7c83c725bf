using System;

namespace Syretro.Common.Serialization
{
    /// <summary>
    /// A storage for a settings object; what the storage is belongs to the subclass.
    /// </summary>
    public abstract class SettingsSaverBase
    {
        /// <summary>
        /// False when the settings could not be stored.
        /// </summary>
        public abstract bool SaveSettings(object settings);

        /// <summary>
        /// Null when nothing readable is stored, so the caller starts from its defaults.
        /// </summary>
        public abstract object LoadSettings(Type settingsType);
    }
}

using System;

namespace Syretro.Localization
{
    /// <summary>
    /// Provides information about how to localise a property
    /// </summary>
    public class LocalisationTypeAttribute : Attribute
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LocalisationTypeAttribute()
        {
        }

        /// <summary>
        /// Gets or sets the type of localisation
        /// </summary>
        public LocalizationTypes LocaleType
        {
            // Unless set as a named argument, this holds default(LocalizationTypes), because the
            // constructor assigns nothing.
            get;
            set;
        }
    }
}

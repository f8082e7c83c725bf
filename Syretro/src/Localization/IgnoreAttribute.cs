using System;
using System.Windows.Controls;
using System.Windows;

namespace Syretro.Localization
{
    /// <summary>
    /// Indicates which element or attribute (if any) should be ignored for localisation
    /// </summary>
    public class IgnoreAttribute : Attribute
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IgnoreAttribute()
        {
        }

        /// <summary>
        /// Gets or sets whether to ignore text within the element
        /// </summary>
        public bool InnerText
        {
            // Both flags default to false, so a bare [Ignore] skips nothing. Set InnerText or
            // OuterText as named arguments to choose which part is skipped.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether to ignore the text within the "Text" attribute
        /// </summary>
        public bool OuterText
        {
            get;
            set;
        }
    }
}

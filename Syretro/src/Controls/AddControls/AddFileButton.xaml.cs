/*
 * Code-behind for a Button subclass whose look comes from its XAML; the constructor only loads
 * that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Syretro.Windows;
using Syretro.Localization;
using Syretro.Common.WCFClients.FileService;

namespace Syretro.Controls.AddControls
{
    /// <summary>
    /// Interaction logic for AddFileButton.xaml
    /// </summary>
    public partial class AddFileButton : Button
    {
        #region Constructors

        public AddFileButton()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}

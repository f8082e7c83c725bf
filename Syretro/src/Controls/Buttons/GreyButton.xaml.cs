/*
 * A Button whose look comes from its XAML, loaded by InitializeComponent.
 */
using System.Windows.Controls;

namespace Syretro.Controls.Buttons
{
    public partial class GreyButton : Button
    {
        public GreyButton()
        {
            InitializeComponent();
        }
    }
}

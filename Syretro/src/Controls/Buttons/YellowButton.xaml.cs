/*
 * A Button whose look comes from its XAML, loaded by InitializeComponent.
 */
using System.Windows.Controls;

namespace Syretro.Controls.Buttons
{
    public partial class YellowButton : Button
    {
        public YellowButton()
        {
            InitializeComponent();
        }
    }
}

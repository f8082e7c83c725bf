using System.Windows;
using System.Windows.Controls;

namespace Syretro.Controls.Buttons
{
    /// <summary>
    /// The window's minimize button; its look comes from the style the window gives it. It keeps
    /// itself left of the close button, which shares its top right corner.
    /// </summary>
    public class MinimizeButton : Button
    {
        public MinimizeButton()
        {
            Margin = new Thickness(0, 0, 30, 0);
        }
    }
}

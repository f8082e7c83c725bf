using System.Windows.Controls;
using System.Windows.Media;

namespace Syretro.Controls
{
    /// <summary>
    /// Shows an ImageSource fitted into its box, keeping its proportions, scaled with high
    /// quality.
    /// </summary>
    public class Bitmap : Image
    {
        public Bitmap()
        {
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        }
    }
}

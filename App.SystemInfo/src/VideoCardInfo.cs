/*
 * Holds a video card's name and memory size as two get/set properties over private fields; the
 * setters store any value unchanged, including a null name or a negative size.
 */
namespace App.SystemInfo
{
    internal class VideoCardInfo
    {

        internal string VideoCardName
        {
            get
            {
                return videoCardName;
            }
            set
            {
                videoCardName = value;
            }
        }
        private string videoCardName;

        internal int VideoMemorySize
        {
            get
            {
                return videoMemorySize;
            }
            set
            {
                videoMemorySize = value;
            }
        }
        private int videoMemorySize;
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Syretro.Common.Logging;
using Syretro.Common.WCFClients.FileService;
using Syretro.Common.WCFClients.FileService.Model;

namespace Syretro.Common.Helpers.UI
{
    public static class PresentationImageHelper
    {
        /// <summary>
        /// Edge of the preview stored in a new archive: the thumbnail's 120 at up to 200% scaling.
        /// </summary>
        private const int PreviewSize = 256;

        /// <summary>
        /// The archive's stored preview, read by the service with the password, which also tells
        /// whether the password is right and how many bytes the archive holds. The preview comes
        /// as it was stored, whatever the size the caller will show it at.
        /// </summary>
        public static IconPreview GetFileIcon(string filePath, string password, int size)
        {
            return FileServiceHelper.Current.GetPreview(filePath, password);
        }

        /// <summary>
        /// The image of encoded image bytes (PNG, JPEG, ...); null when there are none.
        /// </summary>
        public static ImageSource Create(byte[] imageBytes)
        {
            if (imageBytes == null || imageBytes.Length == 0)
                return null;

            var image = new BitmapImage();
            using (var stream = new MemoryStream(imageBytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// The preview of a new archive: a PNG of the first entry's shell thumbnail (Windows Vista
        /// and later; the picture itself for an image file) or else its shell icon, fitted into a
        /// PreviewSize square. Null when none can be made; the archive then has no preview.
        /// </summary>
        public static byte[] GetPreviewBytes(List<string> entries)
        {
            try
            {
                var path = entries[0];
                using (var source = SystemInfo.OsVersion >= ReadableOSVersion.WindowsVista
                    ? WindowsThumbnailProvider.GetThumbnail(path, PreviewSize, PreviewSize, ThumbnailOptions.BiggerSizeOk)
                    : GetIconBitmap(path))
                using (var preview = FixedSize(source, PreviewSize, PreviewSize))
                using (var stream = new MemoryStream())
                {
                    preview.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
            catch (Exception erreur)
            {
                Logger.Log(@"preview error: " + erreur);
                return null;
            }
        }

        private static Bitmap GetIconBitmap(string path)
        {
            using (var icon = IconHelper.GetIcon(path, !Directory.Exists(path), IconSize.ExtraLarge, FolderType.Closed))
                return icon.ToBitmap();
        }

        /// <summary>
        /// The image scaled to fit a width by height canvas, keeping its proportions, and
        /// centred on a transparent background.
        /// </summary>
        public static System.Drawing.Image FixedSize(System.Drawing.Image image, int width, int height)
        {
            var scale = Math.Min((double)width / image.Width, (double)height / image.Height);
            var drawWidth = (int)Math.Round(image.Width * scale);
            var drawHeight = (int)Math.Round(image.Height * scale);

            var result = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, (width - drawWidth) / 2, (height - drawHeight) / 2, drawWidth, drawHeight);
            }
            return result;
        }

        /// <summary>
        /// The screen's horizontal dots per inch, 96 at 100% scaling.
        /// </summary>
        public static int GetDPI()
        {
            return ScreenParametersHelper.GetCurrentDpi().Horizontal;
        }
    }
}

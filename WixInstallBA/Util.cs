using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace WixInstallBA
{
    /// <summary>
    /// Helpers of the setup pages.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Converts a system icon, such as the shield, into an image for WPF.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <returns>The frozen image; null when the icon cannot be converted.</returns>
        public static BitmapImage GetSystemImage(Icon icon)
        {
            try
            {
                using (Bitmap bitmap = icon.ToBitmap())
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    // Save leaves the position at the end; without the rewind, BitmapImage would
                    // read nothing.
                    stream.Position = 0;
                    var image = new BitmapImage();
                    image.BeginInit();
                    // OnLoad reads the whole stream in EndInit, so the image outlives the stream
                    // disposed below.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    // A frozen image can be used from threads other than the one that made it.
                    image.Freeze();
                    return image;
                }
            }
            catch
            {
                // Any failure, a null icon included, gives null instead of an exception.
                return null;
            }
        }
    }
}

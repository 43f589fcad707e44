using System.IO;
using System.Windows.Media.Imaging;

namespace ZensaTra.GuiComponents.Helper
{
    internal static class BitmapSourceHelper
    {
        /// <summary>
        /// The bitmap as a WPF image source (through PNG, so no GDI handle is kept); null for null.
        /// </summary>
        internal static BitmapSource ToBitmapSource(System.Drawing.Bitmap bmp)
        {
            if (bmp == null) return null;
            using (MemoryStream stream = new MemoryStream())
            {
                bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}

using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Gen3CustomShell
{
    /// <summary>
    /// Sets the desktop wallpaper from an image of the shell's resources.
    /// </summary>
    public static class Wallpaper
    {
        private const uint SPI_SETDESKWALLPAPER = 0x0014;
        private const uint SPIF_UPDATEINIFILE = 0x01;
        private const uint SPIF_SENDWININICHANGE = 0x02;

        public enum Style
        {
            Stretched
        }

        public enum BitmapType
        {
            Png
        }

        public static void Set(BitmapSource image, Style style, BitmapType type, string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name + "." + type.ToString().ToLowerInvariant());
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fs);
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
            {
                // Stretched: WallpaperStyle 2, not tiled
                key.SetValue("WallpaperStyle", "2");
                key.SetValue("TileWallpaper", "0");
            }

            NativeMethods.SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, path, SPIF_UPDATEINIFILE | SPIF_SENDWININICHANGE);
        }
    }
}

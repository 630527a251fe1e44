/*
 * Converts a System.Drawing icon to a WPF ImageSource by building a bitmap from its native handle,
 * using the whole icon and default size options.
 */
using System.Windows.Interop;

namespace QuaveRix.Controls.MessageBoxEx
{
    internal static class Util
    {
        internal static System.Windows.Media.ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            System.Windows.Media.ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            return imageSource;
        }
    }
}

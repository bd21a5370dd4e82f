/*
 * Renders a WPF Canvas into a 32-bit premultiplied bitmap at the given DPI and writes it to disk
 * as a PNG. SaveCanvas builds the bitmap, and the private helper encodes it.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DemoAviCreator
{
    public class CUtil 
    {
        // canvas -> png file
        public static void SaveCanvas(Canvas canvas, int dpi, string filename) {
            // create bmp object
            int width = (int)canvas.ActualWidth;
            int height = (int)canvas.ActualHeight;
            // The size comes from ActualWidth/ActualHeight cast to int, so the canvas must already
            // be laid out, and fractional pixels are dropped.
            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, dpi, dpi, PixelFormats.Pbgra32);
            bmp.Render(canvas);
            SaveRTBAsPNG(bmp, filename);
        }

        // bmp -> png file
        static void SaveRTBAsPNG(RenderTargetBitmap bmp, string filename) {
            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bmp));
            using (var stm = File.Create(filename)) {
                enc.Save(stm);
            }
        }

    }

}

/*
 * Moves camera frames between GDI+ and WPF. A Bitmap becomes a frozen BitmapImage by way of an
 * in-memory PNG, frames are compared by raw pixels, and a frame becomes JPEG bytes or a
 * timestamped file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Ui.Kiosk
{
    // The camera frame conversions CameraViewModel uses.
    public static class ImageExtensions
    {
        public static BitmapImage ToBitmapImage(this Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // The stream is rewound so the decoder reads the PNG from its start.
                stream.Position = 0;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, which lets the stream be
                // disposed on return.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                // Once frozen, the image can be used from threads other than the one that made it.
                image.Freeze();
                return image;
            }
        }

        // Same size, format and pixels.
        public static bool IsEqual(this BitmapImage image, BitmapImage other)
        {
            // The cheap size and format checks run first, so pixels are copied only for images
            // that could match.
            return other != null && image.PixelWidth == other.PixelWidth && image.PixelHeight == other.PixelHeight
                && image.Format == other.Format && Pixels(image).SequenceEqual(Pixels(other));
        }

        // Saves the image as a JPEG named after the time, in the given folder.
        public static void Save(this BitmapImage image, string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpg"), image.ToBytes());
        }

        public static byte[] ToBytes(this BitmapImage image)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        private static byte[] Pixels(BitmapSource source)
        {
            // Each row is rounded up to whole bytes: width 3 at 24 bits gives 9 bytes, and width
            // 10 at 1 bit gives 2.
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);
            return pixels;
        }
    }
}

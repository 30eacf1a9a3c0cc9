/*
 * Makes QR code images. Png renders text as PNG bytes at error-correction level Q, and the other
 * methods turn those bytes into frozen WPF BitmapImages.
 */
using System.IO;
using System.Windows.Media.Imaging;
using QRCoder;

namespace EasyPay.Utils
{
    public static class QRCodeHelper
    {
        /// <summary> 二维码的 PNG：每个模块 pixelsPerModule 像素，quietZone 大于 0 时带四周空白 </summary>
        public static byte[] Png(string text, int pixelsPerModule, int quietZone)
        {
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            {
                // quietZone only switches the border on or off; its numeric size is not passed to
                // the renderer.
                return new PngByteQRCode(data).GetGraphic(pixelsPerModule, quietZone > 0);
            }
        }

        public static BitmapImage Code(string text, int pixelsPerModule, int quietZone)
        {
            return ImageHelp.ToBitmapImage(Png(text, pixelsPerModule, quietZone));
        }

        /// <summary> 微信、支付宝的支付码，显示方式相同 </summary>
        public static BitmapImage GetWechatAliCode(string text, int pixelsPerModule, int quietZone)
        {
            return Code(text, pixelsPerModule, quietZone);
        }
    }

    public static class ImageHelp
    {
        public static BitmapImage ConvertBase64ToImage(string base64)
        {
            return ToBitmapImage(System.Convert.FromBase64String(base64));
        }

        internal static BitmapImage ToBitmapImage(byte[] png)
        {
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the stream during EndInit, so the image no longer needs the stream
            // afterwards. Freeze then lets the image be used from other threads.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(png);
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}

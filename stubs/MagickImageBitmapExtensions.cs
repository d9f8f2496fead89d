// 代替品（stand-in）：Magick.NET.SystemDrawing パッケージの ToBitmap 拡張メソッドの代わり。
// そのパッケージはこの環境のレジストリに無いため、BorderEraser が呼ぶ ToBitmap だけをここで用意する。
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageMagick
{
    public static class MagickImageBitmapExtensions
    {
        /// <summary>
        /// 画像の画素（BGRA 順）をそのまま 32bit ARGB の Bitmap にする。
        /// </summary>
        public static Bitmap ToBitmap(this IMagickImage<byte> Image)
        {
            using IPixelCollection<byte> Pixels = Image.GetPixels();
            byte[] Bgra = Pixels.ToByteArray(PixelMapping.BGRA)!;

            var Bmp = new Bitmap((int)Image.Width, (int)Image.Height, PixelFormat.Format32bppArgb);
            // 32bit の行幅は常に幅 × 4 なので一度に写せる
            BitmapData Data = Bmp.LockBits(new Rectangle(0, 0, Bmp.Width, Bmp.Height), ImageLockMode.WriteOnly, Bmp.PixelFormat);
            Marshal.Copy(Bgra, 0, Data.Scan0, Bgra.Length);
            Bmp.UnlockBits(Data);
            return Bmp;
        }
    }
}

using PDFtoImage;
using SkiaSharp;
using System.IO;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace GUIToolbox.Helper
{
    /// <summary>
    /// Çeşitli görsel format dönüşümleri için yardımcı metodlar içerir
    /// </summary>
    public static class ImageExtractorPDF
    {
        /// <summary>
        /// BitmapImage'ı belirtilen bölgeyi kırparak PNG Bitmap'e dönüştürür;
        /// </summary>
        /// <param name="cropRect">PDF dosyasının uygun dpi ayarında bir ekran görüntüsü olacak, double oranla alınan koordinatında kırpılacak PDF sayfa görseli;
        /// P1: sol uç konumu 
        /// P2: üst uç konumu 
        /// P3: kesit genişliği
        /// P4: kesit yüksekliği
        /// </param>
        /// <param name="ratioDPI">Kesit koordinatlarının çarpılacağı DPI oranı</param>
        public static System.Drawing.Bitmap BitmapImage2BitmapPNG(BitmapImage bitmapImage, bool flagBlackWhite, Rect cropRect, double ratioDPI)
        {
            // Crop values are scaled into pixel space of the rendered image; e.g. X 100 at ratio
            // 2.0 becomes 200. The casts below truncate, so 200.9 becomes 200.
            cropRect = new Rect(cropRect.X * ratioDPI, cropRect.Y * ratioDPI, cropRect.Width * ratioDPI, cropRect.Height * ratioDPI);

            using (var outStream = new MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();

                if (flagBlackWhite)
                {
                    var grayBitmap = new FormatConvertedBitmap();
                    grayBitmap.BeginInit();
                    grayBitmap.Source = bitmapImage;
                    // Gray16 keeps 16 bits per pixel, so the PNG stays greyscale rather than being
                    // cut to black and white.
                    grayBitmap.DestinationFormat = PixelFormats.Gray16;
                    grayBitmap.EndInit();
                  
                    // The crop is applied after the greyscale conversion, so the rectangle must
                    // lie inside the source pixel bounds or CroppedBitmap throws.
                    enc.Frames.Add(BitmapFrame.Create(new CroppedBitmap(grayBitmap, new Int32Rect((int)cropRect.TopLeft.X, (int)cropRect.TopLeft.Y, (int)cropRect.Width, (int)cropRect.Height))));
                    enc.Save(outStream);
                }
                else
                {
                    enc.Frames.Add(BitmapFrame.Create(new CroppedBitmap(bitmapImage, new Int32Rect((int)cropRect.TopLeft.X, (int)cropRect.TopLeft.Y, (int)cropRect.Width, (int)cropRect.Height))));
                    enc.Save(outStream);
                }

                // The Bitmap is decoded while the stream is still open and a copy is returned, so it
                // does not depend on the stream the using block disposes.
                using (var decoded = new Bitmap(outStream))
                    return new Bitmap(decoded);
            }
        }
        /// <summary>
        /// Same conversion without cropping; the whole image is encoded as a single PNG frame.
        /// </summary>
        public static System.Drawing.Bitmap BitmapImage2BitmapPNG(BitmapImage bitmapImage, bool flagBlackWhite)
        {

            using (var outStream = new MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();

                if (flagBlackWhite)
                {
                    var grayBitmap = new FormatConvertedBitmap();
                    grayBitmap.BeginInit();
                    grayBitmap.Source = bitmapImage;
                    grayBitmap.DestinationFormat = PixelFormats.Gray16;
                    grayBitmap.EndInit();

                    enc.Frames.Add(BitmapFrame.Create(grayBitmap));
                    enc.Save(outStream);
                }
                else
                {
                    enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                    enc.Save(outStream);
                }

                using (var decoded = new Bitmap(outStream))
                    return new Bitmap(decoded);
            }
        }
        /// <summary>
        /// Encodes any System.Drawing image as PNG bytes, whatever its source format.
        /// </summary>
        public static byte[] ImageToByte(System.Drawing.Image img)
        {
            using (var stream = new MemoryStream())
            {
                img.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        #region PDF ile ilgili görsel yükleme metodları...
        /// <summary>
        /// Belirtilen pdf dosyasının belirtilen sayfa numarasındaki görseli elde edilir
        /// </summary>
        /// <param name="dpi">Default değeri 72DPI olan PDF'in görsel kalitesini işaret eder. Büyük dpi değerleri daha yüksek boyutlu ve kaliteli görseli çıktı verir</param>
        public static System.Windows.Media.Imaging.BitmapImage GetImage(string pdfFile, int pageNum, int dpi, string? password = null)
        {
            BitmapImage? bmpImage = null;

            // Only an existing file whose trimmed, lower-cased extension is ".pdf" is opened; any
            // other input returns null.
            if (!string.IsNullOrEmpty(pdfFile) && File.Exists(pdfFile.Trim()) && System.IO.Path.GetExtension(pdfFile.Trim().ToLower()).Equals(".pdf"))
            {
                using (var fs = new FileStream(pdfFile.Trim(), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // At 72 DPI one PDF point maps to one pixel; 144 DPI doubles both sides of the
                    // image.
                    var opt = new PDFtoImage.RenderOptions
                    {
                        Dpi = dpi,
                        WithFormFill = true,
                        AntiAliasing = PDFtoImage.PdfAntiAliasing.All,
                        BackgroundColor = new SKColor(255, 255, 255), // or enable transparency if you prefer
                        UseTiling = true
                    };

                    SKImage? img = null;
                    SKData? data = null;
                    MemoryStream? ms = null;

                    try
                    {
                        // The third argument false keeps the FileStream open, since the using
                        // block above owns it.
                        // pageNum counts from 1 like the PdfPig pages of PDFTextExtractor; PDFtoImage counts from 0.
                        img = SKImage.FromBitmap(Conversion.ToImage(fs, pageNum - 1, false, password, opt));
                        data = img.Encode(SKEncodedImageFormat.Png, 100);
                        ms = new MemoryStream();
                        data.SaveTo(ms);

                        bmpImage = new BitmapImage();
                        bmpImage.BeginInit();
                        bmpImage.StreamSource = ms;
                        // OnLoad reads all pixels during EndInit, so disposing the MemoryStream in
                        // finally leaves the image usable.
                        bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                        bmpImage.EndInit();
                        // Freezing makes the image readable from threads other than the one that
                        // created it.
                        bmpImage.Freeze();
                    }
                    catch
                    {
                        // Any render or decode failure, such as a bad password or page number,
                        // gives null instead of throwing.
                        bmpImage = null;
                    }
                    finally
                    {
                        img?.Dispose();
                        data?.Dispose();
                        ms?.Dispose();
                    }
                }
            }

            // The return type is non-nullable but the value can be null, so callers must check it.
            return bmpImage!;
        }
        #endregion
    }
}

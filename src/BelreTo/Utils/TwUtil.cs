/*
 * Collects static helpers for the themed controls: hex color parsing, DPI scaling, bitmap
 * cropping, rotating and resizing, sibling painting for see-through controls, multipage image
 * access, and native version and composition queries. The DPI factor is measured from the screen
 * once and cached in ScreenScalingFactor for every later scaling call. The aspect-preserving
 * ResizeBitmap overloads share CalculateFitToSize, while ResizeImageWithAspect letterboxes into an
 * exact canvas instead. Returned bitmaps are new objects owned by the caller, except where a
 * method hands back its input.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace BelreTo.Utils
{
    public class TwUtil
    {
        /// <summary>
        /// Index values to pass as the nIndex argument of GetDeviceCaps.
        /// </summary>
        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
            // http://pinvoke.net/default.aspx/gdi32/GetDeviceCaps.html
            LOGPIXELSX = 88,
            LOGPIXELSY = 90
        }

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("dwmapi.dll")]
        public static extern int DwmIsCompositionEnabled(ref int pfEnabled);

        /// <summary>
        /// -1 means the factor has not been measured yet; GetDPIScalingFactor replaces it on first
        /// use.
        /// </summary>
        static float ScreenScalingFactor = -1f; // HiDPI

        /// <summary>
        /// Sequential layout mirrors the native structure, with CSDVersion marshaled inline as 128
        /// characters. OSVersionInfoSize must be set before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct OSVERSIONINFOEX
        {
            internal int OSVersionInfoSize;
            internal int MajorVersion;
            internal int MinorVersion;
            internal int BuildNumber;
            internal int PlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;

            internal UInt16 ServicePackMajor;
            internal UInt16 ServicePackMinor;
            internal Int16 SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }
        
        /// <summary>
        /// Returns 0 on success; GetWinMajorVersion treats any other status as failure.
        /// </summary>
        [DllImport("ntdll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [SecurityCritical]
        internal static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);
        public static Color GetColorFromHex(string hex)
        {
            return ColorTranslator.FromHtml(hex);
        }

        /// <summary>
        /// The target size truncates cropRect's width and height, and the source region is drawn
        /// scaled into it, so a crop of 50.7 x 20 pixels yields a 50 x 20 bitmap. The source is
        /// left undisposed.
        /// </summary>
        public static Bitmap CropImage(Bitmap src, RectangleF cropRect)
        {
            Bitmap target = new Bitmap((int)cropRect.Width, (int)cropRect.Height);
            using (Graphics g = Graphics.FromImage(target))
            {
                g.DrawImage(src, new Rectangle(0, 0, target.Width, target.Height), cropRect, GraphicsUnit.Pixel);
            }
            return target;
        }

        public static int GetProportionalHeight(int width, Size imageSize)
        {
            // Width 640 for a 1920 x 1080 image: ratio 1.777..., and 640 / 1.777... = 360.
            float imageRatio = (float)imageSize.Width / imageSize.Height;
            return (int)Math.Round(width / imageRatio);
        }

        /// <summary>
        /// Rounds to the nearest whole pixel after scaling, so 10 at 144 DPI (factor 1.5) gives 15.
        /// </summary>
        public static int GetDPIScaledValue(int valueToScale)
        {
            return (int)Math.Round(valueToScale * GetDPIScalingFactor());
        }

        public static float GetDPIScaledValue(float valueToScale)
        {
            // The float overload also rounds to a whole number.
            return (float)Math.Round(valueToScale * GetDPIScalingFactor());
        }

        internal static float GetDPIScalingFactor()
        {
            if (ScreenScalingFactor == -1f)
            {
                // A Graphics for the null window handle reads the screen, so 120 DPI gives 120 /
                // 96 = 1.25. The value is cached, and a later DPI change is not seen.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    ScreenScalingFactor = g.DpiX / 96f; // HiDPI, the LOGPIXELSX of the screen
                }
            }
            return ScreenScalingFactor;
        }

        public static int GetProportionalWidth(int height, Size imageSize)
        {
            // Height 300 for an 800 x 600 image: ratio 1.333..., and 300 x 1.333... = 400.
            float imageRatio = (float)imageSize.Width / imageSize.Height;
            return (int)Math.Round(height * imageRatio);
        }

        /// <summary>
        /// Rotates in place and returns the same instance. Negative angles map to the equivalent
        /// clockwise turn (-90 acts as 270), and any other value leaves the image untouched.
        /// </summary>
        public static Bitmap RotateBitmap(Bitmap tmpImage, int imageRotation)
        {
            switch (imageRotation)
            {
                case 90:
                case -270:
                    tmpImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case 180:
                case -180:
                    tmpImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                case -90:
                    tmpImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;

            }
            return tmpImage;
        }

        public static Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight)
        {
            // A zero size or a null bitmap returns the input itself, not a copy, so the result may
            // be the caller's own object. Otherwise the image is stretched to exactly nWidth x
            // nHeight.
            if (nWidth == 0 || nHeight == 0 || b == null)
            {
                return b;
            }

            Bitmap result = new Bitmap(nWidth, nHeight);
            using (Graphics g = Graphics.FromImage(result))
                g.DrawImage(b, 0, 0, nWidth, nHeight);

            return result;
        }

        /// <summary>
        /// Both sizes are compared to the container shrunk by offset on every side, and the larger
        /// ratio divides the control size so it fits wholly inside. A 400 x 100 control in a 200 x
        /// 100 container gives ratios 2 and 1, so the result is 200 x 50. A smaller control is
        /// scaled up the same way, and results are truncated.
        /// </summary>
        internal static Size CalculateFitToSize(Size containerSize, Size controlSize, int offset)
        {
            containerSize = new Size(containerSize.Width - (offset * 2), containerSize.Height - (offset * 2));
            float widthRatio = (float)controlSize.Width / (float)containerSize.Width;
            float heightRatio = (float)controlSize.Height / (float)containerSize.Height;
            float ratio = 1;

            // A control of zero width and height has no shape to fit, so the shrunk container is
            // returned as is.
            if (widthRatio == 0f && heightRatio == 0f)
                return containerSize;

            if (heightRatio > widthRatio)
                ratio = heightRatio;
            else
                ratio = widthRatio;

            int scaledWidth = (int)(controlSize.Width / ratio);
            int scaledHeight = (int)(controlSize.Height / ratio);

            containerSize = new Size(scaledWidth, scaledHeight);
            return containerSize;
        }
        public static Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight, bool preserveAspectRatio)
        {
            if (nWidth == 0 || nHeight == 0 || b == null)
            {
                return b;
            }
            // The fitted size replaces the requested one, so the result is no larger than nWidth x
            // nHeight and has no padding around it.
            if (preserveAspectRatio)
            {
                Size fitSize = CalculateFitToSize(new Size(nWidth, nHeight), b.Size, 0);
                nWidth = fitSize.Width;
                nHeight = fitSize.Height;
            }

            Bitmap result = new Bitmap(nWidth, nHeight);

            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(b, 0, 0, nWidth, nHeight);
            }

            // Forces a full garbage collection after each resize.
            GC.Collect();
            return result;
        }

        public static Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight, bool preserveAspectRatio, PixelFormat pixelFormat)
        {
            if (nWidth == 0 || nHeight == 0 || b == null)
            {
                return b;
            }
            if (preserveAspectRatio)
            {
                Size fitSize = CalculateFitToSize(new Size(nWidth, nHeight), b.Size, 0);
                nWidth = fitSize.Width;
                nHeight = fitSize.Height;
            }

            // Graphics.FromImage throws for indexed pixel formats, so pixelFormat must be one GDI+
            // can draw into.
            Bitmap result = new Bitmap(nWidth, nHeight, pixelFormat);

            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(b, 0, 0, nWidth, nHeight);
            }

            GC.Collect();
            return result;
        }

        /// <summary>
        /// Scales the image to fit Width x Height without distortion and centers it on a white
        /// canvas of exactly that size. For 400 x 200 into 100 x 100, the factors are 0.25 and 0.5;
        /// the smaller, 0.25, is used, giving a 100 x 50 image at Y offset 25.
        /// </summary>
        public static Image ResizeImageWithAspect(Image imgPhoto, int Width, int Height, PixelFormat pixelFormat)
        {
            Bitmap bmPhoto = null;
            // Up to five attempts are made. An OutOfMemoryException disposes the partial bitmap,
            // collects, waits a second and retries, and if all five fail null is returned. Other
            // exceptions propagate.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    int sourceWidth = imgPhoto.Width;
                    int sourceHeight = imgPhoto.Height;

                    int sourceX = 0;
                    int sourceY = 0;
                    int destX = 0;
                    int destY = 0;

                    float nPercent = 0;
                    float nPercentW = 0;
                    float nPercentH = 0;

                    nPercentW = ((float)Width / (float)sourceWidth);
                    nPercentH = ((float)Height / (float)sourceHeight);
                    if (nPercentH < nPercentW)
                    {
                        nPercent = nPercentH;
                        destX = System.Convert.ToInt16((Width - (sourceWidth * nPercent)) / 2);
                    }
                    else
                    {
                        nPercent = nPercentW;
                        destY = System.Convert.ToInt16((Height - (sourceHeight * nPercent)) / 2);
                    }

                    int destWidth = (int)(sourceWidth * nPercent);
                    int destHeight = (int)(sourceHeight * nPercent);

                    bmPhoto = new Bitmap(Width, Height, pixelFormat);
                    // Source resolution is copied only when both values are positive.
                    if (imgPhoto.HorizontalResolution > 0 && imgPhoto.VerticalResolution > 0)
                    {
                        bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);
                    }

                    using (Graphics grPhoto = Graphics.FromImage(bmPhoto))
                    {
                        grPhoto.Clear(Color.White);
                        grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                        grPhoto.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;

                        grPhoto.DrawImage(imgPhoto,
                            new Rectangle(destX, destY, destWidth, destHeight),
                            new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                            GraphicsUnit.Pixel);
                    }

                    GC.Collect();
                }
                catch (OutOfMemoryException)
                {
                    if (bmPhoto != null)
                    {
                        bmPhoto.Dispose();
                    }
                    bmPhoto = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Thread.Sleep(1000);
                    continue;
                }
                // Reached only when the attempt succeeded.
                break;
            }

            return bmPhoto;
        }

        /// <summary>
        /// Imitates transparency by painting, into g, the siblings that lie behind control and
        /// overlap it.
        /// </summary>
        public static void MakeTransparentControl(Control control, Graphics g)
        {
            Control parent = control.Parent;
            if (parent == null) return;

            Rectangle myBounds = control.Bounds;

            Control.ControlCollection ctrlCol = parent.Controls;
            int startIndex = ctrlCol.IndexOf(control);
            Bitmap bitmap = null;
            // A lower index in Controls is nearer the front, so indexes above the control's are
            // behind it. Walking from the last index down draws the back-most first and lets
            // nearer siblings cover it. Drawing happens in parent coordinates on a parent-sized
            // bitmap.
            for (int i = ctrlCol.Count - 1; i > startIndex; i--)
            {
                // A sibling that fails to draw is skipped, and the rest are still painted.
                try
                {
                    Control c = ctrlCol[i];
                    if (c.Bounds.IntersectsWith(myBounds))
                    {
                        if (bitmap == null)
                        {
                            bitmap = new Bitmap(parent.Width, parent.Height);
                        }

                        c.DrawToBitmap(bitmap, c.Bounds);
                    }
                }
                catch (Exception)
                {
                }
            }
            // With no overlapping sibling nothing is painted. Otherwise the control's region of
            // the parent bitmap is copied onto its client area; the parent's own background is not
            // included.
            if (bitmap == null) return;
            g.DrawImage(bitmap, control.ClientRectangle,
                            myBounds, GraphicsUnit.Pixel);
            bitmap.Dispose();
        }

        public static bool IsAeroEnabled()
        {
            // Reports false without querying the system.
            return false;
        }

        private static int GetWinMajorVersion()
        {
            OSVERSIONINFOEX osVersion = new OSVERSIONINFOEX();
            // On a nonzero status, the major version comes from Environment.OSVersion instead.
            osVersion.OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            if (RtlGetVersion(ref osVersion) != 0)
                return Environment.OSVersion.Version.Major;
            return osVersion.MajorVersion;
        }

        public static Image Indexed2Image(Image img, PixelFormat fmt)
        {
            // Redrawing into a new bitmap of fmt at the same size converts the pixel format, which
            // lets an indexed image be drawn on later. fmt itself must not be indexed, or
            // Graphics.FromImage throws.
            Bitmap bmp = new Bitmap(img.Width, img.Height, fmt);
            Graphics g = Graphics.FromImage(bmp);

            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            g.DrawImage(img, 0, 0, img.Width, img.Height);
            g.Dispose();

            return bmp;
        }

        public static int GetMultiPageCount(string file)
        {
            // Counts frames along the page dimension, as in a multipage TIFF; the file is released
            // when the image is disposed.
            using (Image image = Image.FromFile(file))
            {
                return image.GetFrameCount(FrameDimension.Page);
            }
        }

        /// <param name="page">The page (frame) index, 0-based</param>
        public static Bitmap GetFromMultiPage(string file, int page)
        {
            // The new Bitmap is built from the selected frame while the file image is still open,
            // so it outlives the using block.
            using (Image image = Image.FromFile(file))
            {
                image.SelectActiveFrame(FrameDimension.Page, page);
                return new Bitmap(image);
            }
        }

        public static byte[] ImageToByte(Image img)
        {
            // Uses the type converter for Image to produce the byte array.
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }
    }
}

using System.Drawing;
using System.Windows.Forms;
using BelreTo.Styles;
using BelreTo.Utils;
using Xunit;

namespace Tests
{
    public class TwUtilTests
    {
        [Fact]
        public void ResizesWithAndWithoutAspect()
        {
            Bitmap image = Helpers.Filled(200, 100, Color.Red);

            Assert.Equal(new Size(50, 80), TwUtil.ResizeBitmap(image, 50, 80).Size);
            Assert.Equal(new Size(50, 25), TwUtil.ResizeBitmap(image, 50, 80, true).Size);
            Assert.Equal(new Size(40, 20), TwUtil.ResizeBitmap(image, 80, 20, true, System.Drawing.Imaging.PixelFormat.Format32bppArgb).Size);

            // the image is centred on a white canvas of the asked size
            Bitmap framed = (Bitmap)TwUtil.ResizeImageWithAspect(image, 100, 100, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Assert.Equal(new Size(100, 100), framed.Size);
            Assert.Equal(Color.White.ToArgb(), framed.GetPixel(50, 5).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), framed.GetPixel(50, 50).ToArgb());

            // an image without a resolution (a new Bitmap under Mono, as a BMP file is) is framed too
            Assert.Equal(new Size(100, 100), TwUtil.ResizeImageWithAspect(new Bitmap(20, 10), 100, 100, System.Drawing.Imaging.PixelFormat.Format32bppArgb).Size);
        }

        [Fact]
        public void RotatesCropsAndKeepsProportions()
        {
            Assert.Equal(new Size(100, 200), TwUtil.RotateBitmap(Helpers.Filled(200, 100, Color.Red), 90).Size);
            Assert.Equal(new Size(100, 200), TwUtil.RotateBitmap(Helpers.Filled(200, 100, Color.Red), -90).Size);
            Assert.Equal(new Size(200, 100), TwUtil.RotateBitmap(Helpers.Filled(200, 100, Color.Red), 180).Size);

            Bitmap halves = Helpers.Filled(100, 50, Color.Red);
            using (Graphics g = Graphics.FromImage(halves))
            {
                g.FillRectangle(Brushes.Blue, 50, 0, 50, 50);
            }
            Bitmap cropped = TwUtil.CropImage(halves, new RectangleF(50, 10, 30, 20));
            Assert.Equal(new Size(30, 20), cropped.Size);
            Assert.Equal(Color.Blue.ToArgb(), cropped.GetPixel(15, 10).ToArgb());

            Assert.Equal(50, TwUtil.GetProportionalHeight(100, new Size(200, 100)));
            Assert.Equal(200, TwUtil.GetProportionalWidth(100, new Size(200, 100)));
        }

        [Fact]
        public void ReadsThePagesOfAMultiPageImage()
        {
            Assert.Equal(2, TwUtil.GetMultiPageCount(Helpers.Tiff));
            Bitmap second = TwUtil.GetFromMultiPage(Helpers.Tiff, 1);
            Assert.Equal(new Size(40, 60), second.Size);
            Assert.Equal(Color.Blue.ToArgb(), second.GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void TransparentControlShowsTheSiblingBehindIt()
        {
            Panel parent = new Panel { Size = new Size(200, 200) };
            Control control = new Control { Bounds = new Rectangle(10, 10, 60, 60) };
            parent.Controls.Add(control);
            parent.Controls.Add(new Panel { Bounds = new Rectangle(0, 0, 50, 50), BackColor = Color.Red });

            Bitmap drawn = Helpers.Filled(60, 60, Color.White);
            using (Graphics g = Graphics.FromImage(drawn))
            {
                TwUtil.MakeTransparentControl(control, g);
            }
            Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.White.ToArgb(), drawn.GetPixel(45, 45).ToArgb());
        }

        [Fact]
        public void DefaultStyleFontIsSegoeUI()
        {
            Assert.Equal("Segoe UI", new TwDefaultStyle().GetFontFamily().Name);
        }
    }
}

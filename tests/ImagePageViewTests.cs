using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelreTo.Controls;
using BelreTo.Data;
using BelreTo.Interface;
using Xunit;

namespace Tests
{
    public class ImagePageViewTests
    {
        /// <summary>The caller's document manager: images kept in memory; every PDF has two pages, page n being n*10 pixels wide at 72 dpi.</summary>
        class MemoryDocumentManager : IDocumentManager
        {
            public Dictionary<string, byte[]> Objects = new Dictionary<string, byte[]>();
            public List<string> Released = new List<string>();

            public byte[] GetObject(string key) { lock (Objects) return Objects[key]; }
            public void SetObject(string key, byte[] data) { lock (Objects) Objects[key] = data; }
            public void DeleteObject(string key) { lock (Objects) Objects.Remove(key); }
            public bool ContainsKey(string key) { lock (Objects) return Objects.ContainsKey(key); }
            public int GetNumberOfPages(string pdfFile) { return 2; }
            public byte[] ExtractPage(string pdfFile, int pageNum, int resolution) { return Png(pageNum * 10 * resolution / 72, 20); }
            public byte[] GetThumbnailFromFile(string pdfFile, int pageNum, int width, int height) { return Png(width, height / 2); }
            public void ReleaseDocument(string pdfFile) { lock (Released) Released.Add(pdfFile); }

            static byte[] Png(int width, int height)
            {
                MemoryStream stream = new MemoryStream();
                Helpers.Filled(width, height, Color.Green).Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        static PictureBox[] Thumbnails(Control view)
        {
            return view.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>())
                .Where(c => c.Name.StartsWith("imageID_")).Cast<PictureBox>().ToArray();
        }

        static void Click(Control view, string button)
        {
            ((Button)Helpers.Find(view, button)).PerformClick();
        }

        [Fact]
        public void AddsSelectsRotatesHandsOnAndDeletesImages()
        {
            string bmp = Path.Combine(Helpers.TempDir(), "wide.bmp");
            Helpers.Filled(40, 20, Color.Red).Save(bmp, System.Drawing.Imaging.ImageFormat.Bmp);
            MemoryDocumentManager documents = new MemoryDocumentManager();
            TwImagePageView view = new TwImagePageView();
            view.DocumentManager = documents;
            view.EnableImageTransformMenu = true;
            view.Size = new Size(1000, 700);
            List<int> counts = new List<int>();
            List<IImageInfo> handedOn = null;
            view.OnImageCountChanged += (s, e) => counts.Add(e.ImageCount);
            view.OnAddSelected += (s, e) => handedOn = e.Images;
            Form form = Helpers.Show(view, 1000, 700);

            // a TIFF page is a thumbnail of its own; the image file loads in the background
            view.AddFiles(new string[] { bmp, Helpers.Tiff });
            Assert.True(Helpers.PumpUntil(() => documents.ContainsKey(bmp)));
            Assert.Equal(3, view.ImageCount);
            Assert.Equal(3, counts.Last());
            PictureBox[] thumbnails = Thumbnails(view);
            Assert.True(Helpers.PumpUntil(() => thumbnails[2].BackgroundImage.Width > thumbnails[2].BackgroundImage.Height));
            Assert.True(thumbnails[1].BackgroundImage.Height > thumbnails[1].BackgroundImage.Width);

            // rotate the wide image right through its context menu, by the item's shortcut key
            ContextMenu menu = thumbnails[2].ContextMenu;
            Assert.Equal("Rotate Right", menu.MenuItems[1].Text);
            menu.MenuItems[1].Shortcut = Shortcut.CtrlR;
            Message key = Message.Create(thumbnails[2].Handle, 0x100, IntPtr.Zero, IntPtr.Zero);
            typeof(ContextMenu).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance, null,
                new Type[] { typeof(Message).MakeByRefType(), typeof(Keys), typeof(Control) }, null)
                .Invoke(menu, new object[] { key, Keys.Control | Keys.R, thumbnails[2] });

            Click(view, "selectAllButton");
            Click(view, "customButton");
            Assert.Equal(new Type[] { typeof(TiffImageInfo), typeof(TiffImageInfo), typeof(FileImageInfo) }, handedOn.Select(i => i.GetType()));
            Assert.Equal(new Size(30, 20), handedOn[0].GetImage().Size);
            Assert.Equal(new Size(40, 60), handedOn[1].GetImage().Size);
            Assert.Equal(new Size(20, 40), handedOn[2].GetImage().Size);

            // select the first page alone and delete it
            Helpers.Raise(thumbnails[0], "OnClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Click(view, "deleteSelectedButton");
            Assert.Equal(2, counts.Last());
            Assert.False(documents.ContainsKey(Helpers.Tiff + "_Page0"));

            Click(view, "deleteAllButton");
            Assert.Equal(0, counts.Last());
            Assert.Empty(documents.Objects);

            // delete all while the loader waits for the window to take the first of two thumbnails: the loader goes on
            string second = Path.Combine(Path.GetDirectoryName(bmp), "second.bmp");
            File.Copy(bmp, second);
            view.AddFiles(new string[] { bmp, second });
            System.Threading.Thread.Sleep(500);
            view.DeleteAll();
            Assert.True(Helpers.PumpUntil(() => documents.ContainsKey(bmp)));
            System.Threading.Thread.Sleep(200);
            Assert.Equal(0, view.ImageCount);
            form.Dispose();
        }

        [Fact]
        public void PdfPagesComeThroughTheDocumentManager()
        {
            MemoryDocumentManager documents = new MemoryDocumentManager();
            TwImagePageView view = new TwImagePageView();
            view.DocumentManager = documents;
            view.PDFResolution = 144;
            List<IImageInfo> handedOn = null;
            view.OnAddSelected += (s, e) => handedOn = e.Images;
            Form form = Helpers.Show(view, 1000, 700);

            view.AddFiles(new string[] { "/scans/letter.pdf" });
            Assert.True(Helpers.PumpUntil(() => documents.Released.Count == 1));
            Assert.Equal(2, view.ImageCount);
            Assert.True(Helpers.PumpUntil(() => Thumbnails(view).All(t => t.BackgroundImage.Width > t.BackgroundImage.Height)));

            Click(view, "selectAllButton");
            Click(view, "customButton");
            Assert.Equal(new Size(10 * 2, 20), handedOn[0].GetImage().Size);
            Assert.Equal(new Size(20 * 2, 20), handedOn[1].GetImage().Size);
            form.Dispose();
        }
    }
}

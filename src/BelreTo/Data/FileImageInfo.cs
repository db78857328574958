using System.Drawing;
using System.IO;
using BelreTo.Interface;

namespace BelreTo.Data
{
    /// <summary>
    /// An image file; its image is the one stored under the storage key, when it is set
    /// </summary>
    public class FileImageInfo : IImageInfo
    {
        public string FilePath { get; set; }

        public string StorageKey { get; set; }

        public IDocumentManager DocumentManager { get; set; }

        public Bitmap GetImage()
        {
            if (StorageKey != null)
            {
                return (Bitmap)Image.FromStream(new MemoryStream(DocumentManager.GetObject(StorageKey)));
            }
            return LoadImage();
        }

        protected virtual Bitmap LoadImage()
        {
            return new Bitmap(FilePath);
        }
    }
}

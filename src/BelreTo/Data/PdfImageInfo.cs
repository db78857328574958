using System.Drawing;
using System.IO;
using BelreTo.Interface;

namespace BelreTo.Data
{
    /// <summary>
    /// A page of a PDF document, extracted through the document manager
    /// </summary>
    public class PdfImageInfo : FileImageInfo
    {
        public PdfImageInfo(IDocumentManager documentManager)
        {
            DocumentManager = documentManager;
        }

        /// <summary>
        /// The page number, 1-based
        /// </summary>
        public int PageNum { get; set; }

        public int PDFResolution { get; set; }

        protected override Bitmap LoadImage()
        {
            return (Bitmap)Image.FromStream(new MemoryStream(DocumentManager.ExtractPage(FilePath, PageNum, PDFResolution)));
        }
    }
}

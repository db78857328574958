namespace BelreTo.Interface
{
    /// <summary>
    /// Stores the images of a TwImagePageView by key and reads PDF documents; the caller of the view hands it in
    /// </summary>
    public interface IDocumentManager
    {
        byte[] GetObject(string key);

        void SetObject(string key, byte[] data);

        void DeleteObject(string key);

        bool ContainsKey(string key);

        int GetNumberOfPages(string pdfFile);

        /// <summary>
        /// Extracts a page of a PDF document as an image at the resolution.
        /// </summary>
        /// <returns>The bytes of the page image</returns>
        byte[] ExtractPage(string pdfFile, int pageNum, int resolution);

        byte[] GetThumbnailFromFile(string pdfFile, int pageNum, int width, int height);

        void ReleaseDocument(string pdfFile);
    }
}

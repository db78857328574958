using System.Drawing;
using BelreTo.Utils;

namespace BelreTo.Data
{
    /// <summary>
    /// A page of a multi-page TIFF file
    /// </summary>
    public class TiffImageInfo : FileImageInfo
    {
        /// <summary>
        /// The page number, 1-based
        /// </summary>
        public int PageNum { get; set; }

        protected override Bitmap LoadImage()
        {
            return TwUtil.GetFromMultiPage(FilePath, PageNum - 1);
        }
    }
}

using System.Drawing;

namespace BelreTo.Interface
{
    /// <summary>
    /// An image that the user selected in a TwImagePageView
    /// </summary>
    public interface IImageInfo
    {
        /// <summary>
        /// Gets the image of the selected page.
        /// </summary>
        Bitmap GetImage();
    }
}

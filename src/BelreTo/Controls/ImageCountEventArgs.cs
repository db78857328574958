namespace BelreTo.Controls
{
    using System;

    /// <summary>
    /// The number of images in a TwImagePageView
    /// </summary>
    public class ImageCountEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageCountEventArgs"/> class.
        /// </summary>
        /// <param name="imageCount">The image count.</param>
        public ImageCountEventArgs(int imageCount)
        {
            this.ImageCount = imageCount;
        }

        /// <summary>
        /// Gets the image count
        /// </summary>
        public int ImageCount { get; private set; }
    }
}

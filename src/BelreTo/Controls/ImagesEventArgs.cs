namespace BelreTo.Controls
{
    using System;
    using System.Collections.Generic;
    using BelreTo.Interface;

    /// <summary>
    /// The images that "Add selected" hands to the caller
    /// </summary>
    public class ImagesEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImagesEventArgs"/> class.
        /// </summary>
        /// <param name="images">The selected images.</param>
        public ImagesEventArgs(List<IImageInfo> images)
        {
            this.Images = images;
        }

        /// <summary>
        /// Gets the selected images, in the order of the view
        /// </summary>
        public List<IImageInfo> Images { get; private set; }
    }
}

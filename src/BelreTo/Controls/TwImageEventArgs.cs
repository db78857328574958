namespace BelreTo.Controls
{
    using System;

    /// <summary>
    /// Image event args
    /// </summary>
    public class TwImageEventArgs : EventArgs
    {
        private string fileFullPath;
        private string storageKey;
        private int imageId;

        /// <summary>
        /// Initializes a new instance of the <see cref="TwImageEventArgs"/> class.
        /// </summary>
        /// <param name="imageId">The image id.</param>
        /// <param name="storageKey">The storage key.</param>
        /// <param name="fileFullPath">Full path to image file</param>
        public TwImageEventArgs(int imageId, string storageKey, string fileFullPath)
        {
            // Values are stored as given with no checks, so storageKey and fileFullPath may be
            // null. The properties are read-only, so the arguments cannot change after
            // construction.
            this.imageId = imageId;
            this.storageKey = storageKey;
            this.fileFullPath = fileFullPath;
        }

        /// <summary>
        /// Gets the storage key.
        /// </summary>
        /// <value>
        /// The storage key.
        /// </value>
        public string StorageKey
        {
            get
            {
                return this.storageKey;
            }
        }

        /// <summary>
        /// Gets the id of the image
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int ImageId
        {
            get
            {
                return this.imageId;
            }
        }

        /// <summary>
        /// Gets the full path.
        /// </summary>
        /// <value>
        /// The full path.
        /// </value>
        public string FileFullPath
        {
            get
            {
                return this.fileFullPath;
            }
        }
    }
}

using BelreTo.Interface;

namespace BelreTo.Data
{
    /// <summary>
    /// An object stored in the document manager: its key and its bytes
    /// </summary>
    public class StorageItem
    {
        private IDocumentManager documentManager;
        private byte[] data;

        /// <param name="data">The bytes, or null to read them from the document manager</param>
        public StorageItem(IDocumentManager documentManager, string key, byte[] data)
        {
            this.documentManager = documentManager;
            this.Key = key;
            this.data = data;
        }

        public string Key { get; private set; }

        public byte[] Data
        {
            get
            {
                if (data == null)
                {
                    data = documentManager.GetObject(Key);
                }
                return data;
            }
        }
    }
}

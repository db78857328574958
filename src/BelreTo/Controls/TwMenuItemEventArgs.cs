namespace BelreTo.Controls
{
    using System;

    /// <summary>
    /// Menu item event args 
    /// </summary>
    public class TwMenuItemEventArgs : EventArgs
    {
        private string itemName;

        /// <summary>
        /// Initializes a new instance of the <see cref="TwMenuItemEventArgs"/> class.
        /// </summary>
        /// <param name="itemName">Name of the menu item component</param>
        public TwMenuItemEventArgs(string itemName)
        {
            // The name is stored as passed, and null is not rejected. It cannot change after
            // construction.
            this.itemName = itemName;
        }

        /// <summary>
        /// Gets name of clicked menu item component
        /// </summary>
        /// <returns>Name of clicked menu item</returns>
        public string ItemName
        {
            get 
            {
                return this.itemName; 
            }
        }
    }
}

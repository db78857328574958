namespace BelreTo.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// Class TwFlatTabControlFilter, Used to filter windows forms mouse messages
    /// </summary>
    public class TwFlatTabControlFilter : IMessageFilter
    {
        /// <summary>
        /// The filter sees messages for every window of the thread, not just the tab control.
        /// Cursor positions are therefore converted to the control's client coordinates.
        /// </summary>
        private TwFlatTabControl mainControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="TwFlatTabControlFilter"/> class.
        /// </summary>
        /// <param name="control">The main control TwFlatTabControl</param>
        public TwFlatTabControlFilter(TwFlatTabControl control)
        {
            this.mainControl = control;
        }

        /// <summary>
        /// Filters out a message before it is dispatched.
        /// </summary>
        /// <param name="msg">The message to be dispatched. You cannot modify this message.</param>
        /// <returns>
        /// true to filter the message and stop it from being dispatched; false to allow the message to continue to the next filter or control.
        /// </returns>
        public bool PreFilterMessage(ref Message msg)
        {
            // Only messages with a window handle are forwarded. 514 goes to MouseClicked and 512
            // goes to OnHeaderMouseMove.
            if ((msg.Msg == 514) && (msg.HWnd != System.IntPtr.Zero))
            {
                this.mainControl.MouseClicked(this.mainControl.PointToClient(Cursor.Position));
            }
            else if ((msg.Msg == 512) && (msg.HWnd != System.IntPtr.Zero))
            {
                this.mainControl.OnHeaderMouseMove(this.mainControl.PointToClient(Cursor.Position));
            }

            // Always returns false, so every message still reaches its own target.
            return false;
        }
    }
}

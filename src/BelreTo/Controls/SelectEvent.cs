using System;

namespace BelreTo.Controls
{
    /// <summary>
    /// What a mouse action does to the selection of a TwSelectablePictureBox
    /// </summary>
    [Flags]
    internal enum SelectEvent
    {
        None = 0,
        SizeTop = 1,
        SizeBottom = 2,
        SizeLeft = 4,
        SizeRight = 8,
        Move = 16
    }
}

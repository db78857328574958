using System.Windows.Forms;

namespace BelreTo.Controls
{
    /// <summary>
    /// Panel of the Tw controls, used by the page views for their footer and image panels
    /// </summary>
    public class TwPanel : Panel
    {
    }
}

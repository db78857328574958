using System.Windows.Forms;
using BelreTo.Controls;

namespace BelreTo.Forms
{
    /// <summary>
    /// Navigation form: a form with a TwTabControl whose side bar shows the form's title and subtitle
    /// </summary>
    public class TwTabForm : Form
    {
        protected TwTabControl tabControl = new TwTabControl();

        public TwTabForm()
        {
            this.Controls.Add(tabControl);
        }

        public string Title
        {
            get { return tabControl.Title; }
            set { tabControl.Title = value; }
        }

        public string SubTitle
        {
            get { return tabControl.SubTitle; }
            set { tabControl.SubTitle = value; }
        }
    }
}

using System.Windows.Forms;

using VeldaNix.LibCs;

namespace Fuu.Forms
{
    /// <summary>
    /// The borderless window shown for a moment at start: the program's name and version.
    /// </summary>
    public partial class SplashForm : Form
    {
        public SplashForm()
        {
            InitializeComponent();
            lblName.Text = AppInfo.Name;
            lblVersion.Text = "Version " + Application.ProductVersion;
        }
    }
}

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
            // The build metadata after a '+' (the source revision) is left out.
            string version = Application.ProductVersion;
            int plus = version.IndexOf('+');
            lblVersion.Text = "Version " + ((plus > 0) ? version.Substring(0, plus) : version);
        }
    }
}

using System.Reflection;

namespace OTAP
{
    /// <summary>
    /// Shows the program's name and its assembly version.
    /// </summary>
    public partial class VersionWindow : System.Windows.Window
    {
        public VersionWindow()
        {
            InitializeComponent();
            textBlockVersion.Text = "Version: " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}

using System.Windows.Controls;

namespace RazorSourceGenerator
{
    /// <summary>
    /// The settings form and the template list of one settings file (DataContext: ConfigViewModel).
    /// </summary>
    public partial class ConfigView : UserControl
    {
        public ConfigView()
        {
            InitializeComponent();
        }
    }
}

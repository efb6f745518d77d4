using System.Windows;

using MahApps.Metro.Controls;

namespace RazorSourceGenerator
{
    /// <summary>
    /// Offers a sample connection string per provider; the chosen one can be edited before OK.
    /// </summary>
    public partial class ConnectionStringHelp : MetroWindow
    {
        public ConnectionStringHelp()
        {
            InitializeComponent();
        }

        public string SelectedConnectionString
        {
            get { return txtConnectionString.Text; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

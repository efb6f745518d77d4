using System.Windows;

using MahApps.Metro.Controls;

namespace RazorSourceGenerator
{
    /// <summary>
    /// Lists the tables and views of the database (DataContext: SchemaInfoViewModel) so that the
    /// checked ones become TableNames; OK accepts, Cancel closes without a change.
    /// </summary>
    public partial class SchemaInfoView : MetroWindow
    {
        public SchemaInfoView()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

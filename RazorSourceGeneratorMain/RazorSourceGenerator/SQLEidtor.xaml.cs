/*
 * Modal SQL editing dialog: OK and Cancel set DialogResult, which closes the window and becomes
 * the return value of ShowDialog, and the caller reads txtSQL afterwards. On load the caret is
 * placed after the existing text and the box takes focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using MahApps.Metro.Controls;

namespace RazorSourceGenerator
{
    public partial class SQLEidtor : MetroWindow
    {
        public SQLEidtor()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            txtSQL.Text = "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtSQL.SelectionStart = txtSQL.Text.Length;
            txtSQL.Focus();
        }

    }
}

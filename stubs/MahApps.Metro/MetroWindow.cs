// Build-only stand-in for MahApps.Metro, which is not served here: the front end's windows
// derive from MetroWindow, which here is a plain WPF window without the Metro styling.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

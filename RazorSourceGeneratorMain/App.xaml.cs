using System.Windows;

namespace RazorSourceGeneratorMain
{
    public partial class App : Application
    {
    }
}

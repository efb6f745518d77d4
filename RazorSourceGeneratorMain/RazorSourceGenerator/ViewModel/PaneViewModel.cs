using GalaSoft.MvvmLight;

namespace RazorSourceGenerator.ViewModel
{
    /// <summary>
    /// Base of the view models that the main window shows as documents.
    /// </summary>
    public abstract class PaneViewModel : ViewModelBase
    {
    }
}

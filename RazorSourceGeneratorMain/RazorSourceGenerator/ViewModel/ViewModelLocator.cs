/*
 * Hands views one MainViewModel; the field is static, so each new locator replaces it and Main
 * returns the instance built most recently.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RazorSourceGenerator.ViewModel
{
    public class ViewModelLocator
    {
        private static MainViewModel _main;

        public ViewModelLocator()
        {
            _main = new MainViewModel();
        }
        
        public MainViewModel Main
        {
            get
            {
                return _main;
            }
        }
    }
}

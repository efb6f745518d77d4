/*
 * Wraps MessageBox.Show so that every box carries the same caption, an icon for its kind, and an
 * OK button, or OK and Cancel for a confirmation.
 */
using System.Windows;

namespace RazorSourceGenerator
{
    /// <summary>
    /// Message boxes shown by the view models, captioned with the program's name.
    /// </summary>
    public static class Utils
    {
        private const string CAPTION = "RazorSourceGenerator";

        public static void ShowError(string message)
        {
            MessageBox.Show(message, CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowWarn(string message)
        {
            MessageBox.Show(message, CAPTION, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowInfo(string message)
        {
            MessageBox.Show(message, CAPTION, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowConfirmOKCancel(string format, params object[] args)
        {
            // The text is built with string.Format, so a literal brace in format must be doubled;
            // the caller compares the result with MessageBoxResult.OK to go on.
            return MessageBox.Show(string.Format(format, args), CAPTION, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }
    }
}

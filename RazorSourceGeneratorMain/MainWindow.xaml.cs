using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AvalonDock;
using System.Drawing;
using System.Runtime.InteropServices;
using MahApps.Metro.Controls;
using System.Windows.Media;
using System.Windows.Interop;

namespace RazorSourceGeneratorMain
{
    public partial class MainWindow : MetroWindow
    {
        //DWM call that extends the aero glass frame into the client area
        [DllImport("DwmApi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IntPtr mainWindowPtr = new WindowInteropHelper(this).Handle;
                HwndSource mainWindowSource = HwndSource.FromHwnd(mainWindowPtr);
                // The client area background must be fully transparent or the extended DWM frame
                // would be painted over.
                mainWindowSource.CompositionTarget.BackgroundColor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);

                using System.Drawing.Graphics gObject = System.Drawing.Graphics.FromHwnd(mainWindowPtr);
                var dpiX = gObject.DpiX;
                var dpiY = gObject.DpiY;

                var margins = new MARGINS();
                // DWM margins are device pixels, so they are scaled from 96 DPI; at 144 DPI, 5 *
                // 1.5 = 7.5 rounds to 8.
                margins.cxLeftWidth = Convert.ToInt32(5 * (dpiX / 96));
                margins.cxRightWidth = Convert.ToInt32(5 * (dpiX / 96));
                // The top margin covers the menu height, truncated to int, plus 5 before scaling.
                margins.cyTopHeight = Convert.ToInt32(((int)menu.ActualHeight + 5) * (dpiX / 96));
                margins.cyBottomHeight = Convert.ToInt32(5 * (dpiX / 96));


                DwmExtendFrameIntoClientArea(mainWindowSource.Handle, ref margins);
            }
            catch (DllNotFoundException)
            {
                // Without DwmApi.dll, the transparent background set above is replaced with white.
                // Only this exception is caught; others propagate.
                Application.Current.MainWindow.Background = System.Windows.Media.Brushes.White;
            }
        }



        //struct for setting the glass margin
        public struct MARGINS
        {
            /// <summary>
            /// Field order and int size must match the native MARGINS layout, since the struct is
            /// passed by ref to DwmExtendFrameIntoClientArea.
            /// </summary>
            public int cxLeftWidth;      // width of left border that retains its size  
            public int cxRightWidth;     // width of right border that retains its size  
            public int cyTopHeight;      // height of top border that retains its size  
            public int cyBottomHeight;   // height of bottom border that retains its size

        };





        public MainWindow()
        {
            InitializeComponent();

            // The generator logs from its run task, so each message is passed to the UI thread.
            RazorSourceGenerator.Generator.LogReport += msg => Dispatcher.BeginInvoke(new Action(() =>
            {
                txtLog.AppendText(msg + Environment.NewLine);
                txtLog.ScrollToEnd();
            }));
        }
   
    }
}

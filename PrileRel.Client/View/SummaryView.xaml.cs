/*
 * Shows a report page in a WebBrowser control and prints it through the browser's COM automation
 * object. When the print button is clicked, the handler writes the current user's Internet
 * Explorer page setup values (0.15 margins, shrink-to-fit), prints, and then writes 0.25 margins
 * with shrinking off. These three calls share only that registry key, so their order is what gives
 * the print its narrow layout. The constructor adjusts the buttons when no cash-in id is set. A
 * static helper renders a browser's drawing to a 300 by 600 PNG file on disk.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using mshtml;

namespace PrileRel.Client.View
{
    /// <summary>
    /// Interaction logic for SummaryView.xaml
    /// </summary>
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
            // The print handler is attached here in code.
            btnPrint.Click += btnPrint_Click;

            // A null, empty or "0" cash-in id means no cash-out. The button is hidden but keeps
            // its layout slot, the print button is relabelled, and the bottom panel is pushed 180
            // units right.
            if (string.IsNullOrEmpty(AppSettings.CASHIN_ID) || AppSettings.CASHIN_ID == "0")
            {
                btnCashout.Visibility = Visibility.Hidden;
                btnPrint.Content = "Print Last";
                spBottom.Margin = new Thickness(180, 0, 0, 0);
            }
        }

        private void wb_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Once the page has loaded, its body overflow is set to hidden so the report shows
            // without scrollbars.
            mshtml.IHTMLDocument2 htmlDoc = (mshtml.IHTMLDocument2) wbReport.Document;
            htmlDoc.body.style.overflow = "hidden";
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // The page setup values must be written before printing so that the print uses them.
            ClearBrowserPrintHeaderAndFooter();
            PrintCurrentPage();
            ResetBrowserPrintHeaderAndFooter();
        }

        /// <summary>
        /// A managed declaration of the COM service provider interface, used to reach the hosting
        /// browser object from the loaded document.
        /// </summary>
        [System.Runtime.InteropServices.ComImport,
        System.Runtime.InteropServices.Guid("6D5140C1-7436-11CE-8034-00AA006009FA"),
        System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            /// <summary>
            /// With PreserveSig, the result code is returned instead of being turned into an
            /// exception, and the caller ignores it.
            /// </summary>
            [System.Runtime.InteropServices.PreserveSig]
            int QueryService(
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)]
            System.Guid guidService,
            [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStruct)]
            System.Guid riid,
            [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            out object ppvObject);
        }

        /// <summary>
        /// Captures the browser's drawing, scales it into a 300 by 600 image and saves it as a PNG
        /// named by a new GUID in the current working directory. It returns that relative name and
        /// leaves the file on disk.
        /// </summary>
        public static string GetThumbnailImage(System.Windows.Controls.WebBrowser CurrentBrowser)
        {
            string fileName = Guid.NewGuid().ToString() + ".png";

            Image snapshotImage = new Image();
            snapshotImage.Width = 300;
            snapshotImage.Height = 600;
            var drawing = System.Windows.Media.VisualTreeHelper.GetDrawing(CurrentBrowser);
            snapshotImage.Source = new System.Windows.Media.DrawingImage(drawing);
            FileStream stream = new FileStream(fileName, FileMode.Create);

            var drawingVisual = new System.Windows.Media.DrawingVisual();
            System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen();
            // The image is stretched into a rectangle at the origin that matches the bitmap size
            // below.
            drawingContext.DrawImage(snapshotImage.Source, new Rect(new System.Windows.Size(300, 600)));
            drawingContext.Close();


            // At 96 DPI, one device-independent unit is one pixel, so the bitmap is exactly 300 by
            // 600 pixels.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)snapshotImage.Width,
                (int)snapshotImage.Height, 96, 96, PixelFormats.Default);
            rtb.Render(drawingVisual);


            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(rtb));
            pngImage.Save(stream);
            stream.Close();


            return fileName;
        }

        void PrintCurrentPage()
        {
            // If the document does not expose a service provider, nothing is printed.
            IOleServiceProvider sp = wbReport.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(
                    IID_IWebBrowserApp, IID_IWebBrowser2, out webBrowser);

                // The result is late-bound, so ExecWB is called dynamically through IDispatch. A
                // null result skips printing.
                if (webBrowser != null)
                {
                    ((dynamic) webBrowser).ExecWB(6, 2, null, null);
                }
            }
        }


        /// <summary>
        /// Opens the page setup key for writing, creating it if it is absent. It then stores every
        /// setting as a string: empty header and footer, 0.15 margins, no background and
        /// shrink-to-fit.
        /// </summary>
        public void ClearBrowserPrintHeaderAndFooter()
        {
            string HeaderFooterKeyPath = @"Software\Microsoft\Internet Explorer\PageSetup";

            RegistryKey key = Registry.CurrentUser.OpenSubKey(HeaderFooterKeyPath, true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(HeaderFooterKeyPath);
            }

            key.SetValue("font", "Verdana");
            key.SetValue("footer", "");
            key.SetValue("header", "");
            key.SetValue("margin_bottom", "0.15");
            key.SetValue("margin_left", "0.15");
            key.SetValue("margin_right", "0.15");
            key.SetValue("margin_top", "0.15");
            key.SetValue("Print_Background", "false");
            key.SetValue("Shrink_To_Fit", "true");
            key.Close();
        }

        /// <summary>
        /// Writes fixed values to the same key (0.25 margins, shrink-to-fit off) rather than
        /// restoring whatever was there before the clear.
        /// </summary>
        public void ResetBrowserPrintHeaderAndFooter()
        {
            string HeaderFooterKeyPath = @"Software\Microsoft\Internet Explorer\PageSetup";

            RegistryKey key = Registry.CurrentUser.OpenSubKey(HeaderFooterKeyPath, true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(HeaderFooterKeyPath);
            }

            key.SetValue("font", "Verdana");
            key.SetValue("footer", "");
            key.SetValue("header", "");
            key.SetValue("margin_bottom", "0.25");
            key.SetValue("margin_left", "0.25");
            key.SetValue("margin_right", "0.25");
            key.SetValue("margin_top", "0.25");
            key.SetValue("Print_Background", "false");
            key.SetValue("Shrink_To_Fit", "false");
            key.Close();
        }


    }
}

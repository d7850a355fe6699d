/*
 * Runs the point-of-sale main window and draws sale receipts with System.Drawing. Once the native
 * window exists, the constructor registers Messenger handlers. Three of them open fixed-size modal
 * windows (settings, cash-out summary, sales history), and each window's Loaded handler digs the
 * view model out of the content and starts its load. A fourth prints a ProductSaleModel through a
 * worker. Printing takes two passes that share the ticketHeight field: PrintTicket first runs the
 * page handler on a one-pixel-high bitmap to measure the receipt, then sizes the paper from that
 * height and prints, and ReceiptPrintDocument feeds the sale back into the same handler to draw
 * the real page.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using PrileRel.Model;
using PrileRel.Client.Message;
using PrileRel.Client.ViewModel;
using PrileRel.Client.View;
using PrileRel.Utils;
using System.Drawing;
using System.Drawing.Printing;
using Drawing = System.Drawing;
using System.Text.RegularExpressions;

namespace PrileRel.Client
{
    /// <summary>
    /// PrintDocument that stores the sale it was built with and hands it to subscribers of its own
    /// page event, so a plain PrintPage handler is not needed.
    /// </summary>
    public class ReceiptPrintDocument : PrintDocument
    {
        /// <summary>
        /// Same shape as a PrintPage handler, plus the sale being printed.
        /// </summary>
        public delegate void ReceiptPrintPageEventHandler(Object source, PrintPageEventArgs args, ProductSaleModel data);

        public event ReceiptPrintPageEventHandler ReceiptPrintPageEvent;
        private ProductSaleModel m_context = null;

        public ReceiptPrintDocument(ProductSaleModel context) : base()
        {
            m_context = context;
        }

        /// <summary>
        /// Called once per page during Print; HasMorePages is never set, so each receipt prints as
        /// one page.
        /// </summary>
        protected override void OnPrintPage(PrintPageEventArgs args)
        {
            ReceiptPrintPageEvent.Invoke(this, args, m_context);
        }
    }

    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Page width of the receipt, used for the bitmap, the paper size and the drawing bounds.
        /// </summary>
        int ticketWidth = 302;
        /// <summary>
        /// Starting value only; each run of OnReceiptPrintPageEvent with a default printer
        /// overwrites it with the measured receipt height.
        /// </summary>
        int ticketHeight = 600;

        public MainWindow()
        {
            InitializeComponent();
            if (!Directory.Exists(AppSettings.APP_DATA_LOGS_FOLDER))
            {
                Directory.CreateDirectory(AppSettings.APP_DATA_LOGS_FOLDER);
            }

            if (!Directory.Exists(AppSettings.APP_DATA_PRINT_FOLDER))
            {
                Directory.CreateDirectory(AppSettings.APP_DATA_PRINT_FOLDER);
            }

            // Copies the current culture so only the short date pattern changes; ToShortDateString
            // on the receipt then prints month/day/year.
            CultureInfo culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name);
            culture.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy";

            Thread.CurrentThread.CurrentCulture = culture;

            // The config must hold a full_window entry; "1" keeps the window state from XAML and
            // any other value forces Normal.
            AppSettings.FULL_WINDOW = (ConfigurationManager.AppSettings["full_window"].ToString() == "1");

            if (!AppSettings.FULL_WINDOW)
            {
                this.WindowState = WindowState.Normal;
            }

            this.Closing += (s, e) => ViewModelLocator.Cleanup();

            // Runs once the native window handle exists, so the hook and the message handlers are
            // set up only after that point.
            SourceInitialized += (sender, e) =>
            {
                WinApiHelperEx.AddHookToWindow(this);

                Messenger.Default.Register<string>(this, Events.ShowSettingsView, (action) =>
                {
                    // Dispatcher.Invoke builds the window on the UI thread whichever thread sent
                    // the message, and ShowDialog blocks that call until the window closes.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MetroWindow PrinterW = new MetroWindow();
                        PrinterW.Title = "Settings View";
                        PrinterW.Width = 1020;
                        PrinterW.Height = 740;
                        PrinterW.MaxWidth = 1020;
                        PrinterW.MaxHeight = 740;
                        PrinterW.MinWidth = 1020;
                        PrinterW.MinHeight = 740;
                        PrinterW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        PrinterW.ResizeMode = ResizeMode.NoResize;
                        PrinterW.Content = new ConfigurationView();
                        // Loaded fires after the content is attached, which lets PrinterW_Loaded
                        // reach ConfigurationView's view model.
                        PrinterW.Loaded += PrinterW_Loaded;
                        PrinterW.ShowDialog();
                    }));
                });

                Messenger.Default.Register<string>(this, Events.ShowSummaryView, (action) =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Only the exact action text "CashOut" counts; any other string opens the
                        // same window without the marker.
                        bool is_cashout = (action == "CashOut");

                        MetroWindow summaryWindow = new MetroWindow();
                        summaryWindow.Title = "Cash Out Summary";
                        summaryWindow.Width = 420;
                        summaryWindow.Height = 740;
                        summaryWindow.MaxWidth = 420;
                        summaryWindow.MaxHeight = 740;
                        summaryWindow.MinWidth = 420;
                        summaryWindow.MinHeight = 740;
                        summaryWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        summaryWindow.ResizeMode = ResizeMode.NoResize;
                        summaryWindow.Content = new SummaryView();

                        if (is_cashout)
                        {
                            // Tag 1 marks a cash-out request; for other actions Tag stays null.
                            summaryWindow.Tag = 1;
                        }

                        summaryWindow.Loaded += SummaryView_Loaded;
                        summaryWindow.ShowDialog();
                    }));
                });

                Messenger.Default.Register<string>(this, Events.ShowTxView, (action) =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MetroWindow txWindow = new MetroWindow();
                        txWindow.Title = "Sales History";
                        txWindow.Width = 1020;
                        txWindow.Height = 740;
                        txWindow.MaxWidth = 1020;
                        txWindow.MaxHeight = 740;
                        txWindow.MinWidth = 1020;
                        txWindow.MinHeight = 740;
                        txWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        txWindow.ResizeMode = ResizeMode.NoResize;
                        txWindow.Content = new View.Tx();
                        txWindow.Loaded += TxWindow_Loaded;
                        txWindow.ShowDialog();
                    }));
                });

                // Receipts are printed through AsyncWorker.Worker; the empty catch covers only
                // exceptions thrown out of the Invoke call itself.
                Messenger.Default.Register<ProductSaleModel>(this, Events.GenerateReceipt, (productSale) =>
                {
                    var worker = new AsyncWorker.Worker();
                    try
                    {
                        worker.Invoke(() =>
                        {
                            PrintTicket(productSale);
                        });
                    }
                    catch (Exception)
                    {
                    }
                });
            };
        }

        /// <summary>
        /// Builds a print job sized to this sale and sends it to a PDF file or to the configured
        /// default printer.
        /// </summary>
        private void PrintTicket(ProductSaleModel productSale)
        {
            ReceiptPrintDocument receiptPrintDocument = new ReceiptPrintDocument(productSale);

            // a first layout on a blank bitmap sets ticketHeight from this receipt
            using (Drawing.Bitmap bitmap = new Drawing.Bitmap(ticketWidth, 1))
            using (Drawing.Graphics gfx = Drawing.Graphics.FromImage(bitmap))
            {
                // Dry run on the blank bitmap: the handler draws nothing useful here but sets
                // ticketHeight, which the PaperSize below needs. Empty rectangles are fine because
                // the handler lays out from ticketWidth and its own constants.
                OnReceiptPrintPageEvent(receiptPrintDocument, new PrintPageEventArgs(gfx, Drawing.Rectangle.Empty, Drawing.Rectangle.Empty, receiptPrintDocument.DefaultPageSettings), productSale);
            }
            // PaperSize takes hundredths of an inch, so the pixel-based layout numbers are reused
            // directly as paper dimensions.
            PaperSize paperSize = new PaperSize("", ticketWidth, ticketHeight);

            receiptPrintDocument.DefaultPageSettings.Landscape = false;

            // StandardPrintController prints without showing a progress dialog.
            receiptPrintDocument.PrintController = new StandardPrintController();
            receiptPrintDocument.DefaultPageSettings.Margins.Left = 0;
            receiptPrintDocument.DefaultPageSettings.Margins.Right = 0;
            receiptPrintDocument.DefaultPageSettings.Margins.Top = 0;
            receiptPrintDocument.DefaultPageSettings.Margins.Bottom = 0;
            receiptPrintDocument.DefaultPageSettings.PaperSize = paperSize;

            // The handler is attached only after the dry run, so Print is the only thing that
            // raises it through the document.
            receiptPrintDocument.ReceiptPrintPageEvent += OnReceiptPrintPageEvent;

            // With PRINT_TO_FILE set to "1", output goes to a fixed PDF printer and is written to
            // the print folder as the transaction ID plus ".pdf", e.g. "1042.pdf".
            if (AppSettings.PRINT_TO_FILE == "1")
            {
                receiptPrintDocument.DefaultPageSettings.PrinterSettings.PrinterName = "Microsoft Print To PDF";
                receiptPrintDocument.PrinterSettings.PrintToFile = true;
                receiptPrintDocument.PrinterSettings.PrintFileName = Path.Combine(AppSettings.APP_DATA_PRINT_FOLDER, productSale.TransactionID + ".pdf");
            }
            else
            {
                // Uses the first printer flagged as default; if none is flagged the name is null.
                receiptPrintDocument.DefaultPageSettings.PrinterSettings.PrinterName = AppSettings.PRINTERS.Where(s => s.IsDefaultPrinter).Select(s => s.PrinterName).FirstOrDefault();
            }

            receiptPrintDocument.Print();
            // Print is synchronous, so the document can be disposed right after it returns.
            receiptPrintDocument.Dispose();
        }

        /// <summary>
        /// Lays out the whole receipt top to bottom on e.Graphics and stores its total height in
        /// ticketHeight. If no printer is flagged as default, nothing is drawn and ticketHeight
        /// keeps its previous value.
        /// </summary>
        void OnReceiptPrintPageEvent(object source, PrintPageEventArgs e, ProductSaleModel data)
        {
            var printer = AppSettings.PRINTERS.FirstOrDefault(s => s.IsDefaultPrinter);

            if (printer != null)
            {
                string ticketFont = "Tahoma";

                string linefiller = "-------------------------------------------------------------------";

                Drawing.Graphics gfx = e.Graphics;

                Drawing.StringFormat format = new Drawing.StringFormat();
                format.Alignment = Drawing.StringAlignment.Center;

                Drawing.Font fontHeader = new Drawing.Font(ticketFont, 15, Drawing.FontStyle.Bold);
                Drawing.Font fontHeader2 = new Drawing.Font(ticketFont, 15, Drawing.FontStyle.Regular);

                //Fonts & Brushes
                Drawing.Font fontMain = new Drawing.Font(ticketFont, 12, Drawing.FontStyle.Bold);
                Drawing.Font fontMain2 = new Drawing.Font(ticketFont, 12, Drawing.FontStyle.Regular);

                //Fonts & Brushes FINE PRINT
                Drawing.Font fontSmall = new Drawing.Font(ticketFont, 8, Drawing.FontStyle.Bold);
                Drawing.Font fontSmall2 = new Drawing.Font(ticketFont, 8, Drawing.FontStyle.Regular);

                float hHeadline = (printer != null) ? gfx.MeasureString(printer.TopOfReceiptText, fontHeader).Height : 0;
                // Both heights come from the same measurement, so the headline height is counted
                // twice in ticketHeight.
                float moveDown = (printer != null) ? gfx.MeasureString(printer.TopOfReceiptText, fontHeader).Height : 0;

                // 18 units per distinct ProductID, matching the one row per group drawn below.
                float prodHeight = data.Details.GroupBy(s => s.ProductID).Count() * 18;

                float lineH = 54;
                float lineH2 = 18;
                float lineH3 = 18;
                float lineT = 20;
                float lineB = 20;

                Drawing.SolidBrush fontColor = new Drawing.SolidBrush(Drawing.Color.DimGray);

                // The constants sum to 220, so the height is 220 plus twice the headline height
                // plus 18 per product. With a 25-unit headline and 3 products that is 220 + 50 +
                // 54 = 324.
                ticketHeight = (int)(lineT + hHeadline + lineH3 + lineH2 + lineH3 + lineH2
                               + lineH3 + prodHeight + lineH3 + lineH + lineH3 + moveDown
                               + lineB);

                // Left edge at 10 and width ticketWidth - 10, so far-aligned text ends at x = 302.
                Drawing.RectangleF adjustedRectangle = new Drawing.RectangleF(10, 0, ticketWidth - 10, ticketHeight);

                //quality settings
                gfx.SmoothingMode = Drawing.Drawing2D.SmoothingMode.AntiAlias;
                gfx.InterpolationMode = Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                gfx.PixelOffsetMode = Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                //Color background
                gfx.FillRectangle(Drawing.Brushes.White, adjustedRectangle);

                gfx.DrawRectangle(Drawing.Pens.WhiteSmoke, 5, 5, ticketWidth, ticketHeight);

                // From here Y is a running cursor that each block advances by its own line height.
                adjustedRectangle.Y += lineT;

                //TOR
                gfx.DrawString(printer.TopOfReceiptText, fontHeader2, fontColor, adjustedRectangle, format);
                adjustedRectangle.Y += hHeadline + lineH3;

                format.Alignment = Drawing.StringAlignment.Near;

                gfx.DrawString(string.Format("Trans ID : {0}", data.TransactionID), fontSmall2, fontColor, adjustedRectangle, format);
                adjustedRectangle.Y += lineH3;

                gfx.DrawString(string.Format("Date & Time : {0} {1}", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString()), fontSmall2, fontColor, adjustedRectangle, format);
                adjustedRectangle.Y += lineH3;

                // The seller shows as up to two initials of the configured employee name, padded
                // to 10 characters.
                gfx.DrawString(string.Format("Seller : {0}", ExtractInitialsFromName(AppSettings.EMPLOYEE_NAME)).PadRight(10), fontSmall2, fontColor, adjustedRectangle, format);
                format.Alignment = Drawing.StringAlignment.Near;

                // Leaves 1.5 line heights (27 units) before the separator under the header block.
                adjustedRectangle.Y += lineH3 * 1.5f;

                gfx.DrawLine(Drawing.Pens.LightGray, 5, adjustedRectangle.Y, ticketWidth, adjustedRectangle.Y);
                adjustedRectangle.Y += 5;

                //PROD LINES
                gfx.DrawString("SR.", fontSmall, fontColor, adjustedRectangle, format);
                adjustedRectangle.X += 30;

                gfx.DrawString("Product", fontSmall, fontColor, adjustedRectangle, format);
                adjustedRectangle.X += 180;

                gfx.DrawString("QTY", fontSmall, fontColor, adjustedRectangle, format);
                adjustedRectangle.X = 10;

                format.Alignment = Drawing.StringAlignment.Far;
                gfx.DrawString("Price", fontSmall, fontColor, adjustedRectangle, format);
                adjustedRectangle.Y += lineH3;

                adjustedRectangle.X = 10;

                gfx.DrawLine(Drawing.Pens.LightGray, 5, adjustedRectangle.Y, ticketWidth, adjustedRectangle.Y);

                int i = 1;

                // Repeated sale lines with the same ProductID collapse into one row whose quantity
                // is the number of lines.
                foreach (var detail in data.Details.GroupBy(s => s.ProductID))
                {
                    adjustedRectangle.X = 10;
                    format.Alignment = Drawing.StringAlignment.Near;

                    var chosen_detail = detail.First();

                    // The first row sits 10 below the separator and later rows 18 apart, which
                    // matches the 18-per-product space reserved in ticketHeight.
                    if (i > 1)
                    {
                        adjustedRectangle.Y += lineH3;
                    }
                    else
                    {
                        adjustedRectangle.Y += 10;
                    }

                    gfx.DrawString(i.ToString() + ".", fontSmall2, fontColor, adjustedRectangle, format);
                    adjustedRectangle.X += 30;

                    gfx.DrawString(chosen_detail.ProductName, fontSmall2, fontColor, adjustedRectangle, format);
                    adjustedRectangle.X += 180;

                    gfx.DrawString(detail.Count().ToString(), fontSmall2, fontColor, adjustedRectangle, format);
                    adjustedRectangle.X = 10;

                    format.Alignment = Drawing.StringAlignment.Far;

                    // The line total is the first entry's price times the count. For example, two
                    // lines at 2.50 print "$5.00"; with the "#.00" format, 0.5 prints "$.50".
                    gfx.DrawString(string.Format("${0:#.00}", chosen_detail.Price * detail.Count()), fontSmall2, fontColor, adjustedRectangle, format);

                    i++;
                }

                adjustedRectangle.X = 10;
                adjustedRectangle.Y += lineH3;

                gfx.DrawLine(Drawing.Pens.LightGray, 5, adjustedRectangle.Y, ticketWidth, adjustedRectangle.Y);
                adjustedRectangle.Y += 10;
                adjustedRectangle.X = 10;

                format.Alignment = Drawing.StringAlignment.Near;
                gfx.DrawString(string.Format("Grand Total ($) : "), fontSmall, fontColor, adjustedRectangle, format);
                format.Alignment = Drawing.StringAlignment.Far;
                gfx.DrawString(string.Format("${0:#.00}", data.TotalAmount), fontSmall, fontColor, adjustedRectangle, format);
                adjustedRectangle.Y += lineH3;
                adjustedRectangle.X = 10;

                format.Alignment = Drawing.StringAlignment.Near;
                gfx.DrawString(string.Format("Cash/Credit ($) : "), fontSmall2, fontColor, adjustedRectangle, format);
                format.Alignment = Drawing.StringAlignment.Far;
                // The amount paid is the cash rendered plus the credit rendered, shown as one
                // figure.
                gfx.DrawString(string.Format("${0:#.00}", (data.CashRendered + data.CreditRendered)), fontSmall2, fontColor, adjustedRectangle, format);
                adjustedRectangle.Y += lineH3;
                adjustedRectangle.X = 10;

                format.Alignment = Drawing.StringAlignment.Near;
                gfx.DrawString(string.Format("Change ($) : "), fontSmall2, fontColor, adjustedRectangle, format);
                format.Alignment = Drawing.StringAlignment.Far;
                gfx.DrawString(string.Format("${0:#.00}", data.ChangeAmount), fontSmall2, fontColor, adjustedRectangle, format);
                adjustedRectangle.X = 10;
                //END OF FOOTER

                format.Alignment = Drawing.StringAlignment.Center;

                // The filler line and the bottom text are placed from ticketHeight rather than
                // from the running cursor, so they sit at the foot of the computed page.
                adjustedRectangle.Y = ticketHeight - 40;
                gfx.DrawString(linefiller, fontSmall2, fontColor, adjustedRectangle, format);

                adjustedRectangle.Y = ticketHeight - 25;
                gfx.DrawString(printer.BottomOfReceiptText, fontSmall2, fontColor, adjustedRectangle, format);

                gfx.Flush();
            }
        }

        /// <summary>
        /// Relies on the window built for ShowTxView holding a View.Tx whose DataContext is a
        /// TransactionViewModel. It then runs a search with an empty string to fill the list on
        /// open.
        /// </summary>
        private void TxWindow_Loaded(object source, RoutedEventArgs e)
        {
            var view = (source as MetroWindow).Content as View.Tx;
            var viewModel = (view.DataContext as TransactionViewModel);

            viewModel.SearchButtonPress(string.Empty);
        }

        /// <summary>
        /// Assumes ConfigurationView's DataContext is a ConfigurationViewModel and loads its
        /// printer list once the window is shown.
        /// </summary>
        private void PrinterW_Loaded(object source, RoutedEventArgs e)
        {
            var view = (source as MetroWindow).Content as ConfigurationView;
            var viewModel = (view.DataContext as ConfigurationViewModel);

            viewModel.LoadPrinters();
        }

        /// <summary>
        /// Assumes SummaryView's DataContext is a SummaryViewModel and loads its transactions once
        /// the window is shown.
        /// </summary>
        private void SummaryView_Loaded(object source, RoutedEventArgs e)
        {
            var view = (source as MetroWindow).Content as SummaryView;
            var viewModel = (view.DataContext as SummaryViewModel);

            viewModel.LoadTx();
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonUp(e);

            var point = e.GetPosition(this);

            // A right-click released in the top 30 units of the window is marked handled, so it
            // does not route on to the elements there.
            if (point.Y <= 30)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns null for a null or empty string, for text that is not valid Base64, and for
        /// bytes that GDI+ cannot read as an image.
        /// </summary>
        public Drawing.Image LoadImage(string base64)
        {
            Drawing.Image image = null;

            try
            {
                if (!string.IsNullOrEmpty(base64))
                {
                    using (var ms = new MemoryStream(Convert.FromBase64String(base64)))
                    {
                        image = Drawing.Image.FromStream(ms);
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }

            return image;
        }

        /// <summary>
        /// Turns a full name into one or two uppercase initials. For example, "Mary-Jane Smith Jr."
        /// becomes "MaryJane Smith Jr", then "MaryJane Smith", and then "MS". A middle name is
        /// skipped, so "John Paul Jones" gives "JJ". With four or more words the last pattern does
        /// not match, so the text is left whole and cut to its first two characters: "Ann Bo Cy Di"
        /// gives "AN". Empty input gives an empty string.
        /// </summary>
        public static string ExtractInitialsFromName(string name)
        {
            // First remove all: punctuation, symbols, control chars, and numbers (unicode style regexes)
            var initials = Regex.Replace(name, @"[\p{P}\p{S}\p{C}\p{N}]+", "");
            // Replacing all possible white spaces with a single space
            initials = Regex.Replace(initials, @"\p{Z}+", " ");
            // Remove all Sr.,Jr.,I,II,III,IV,V,VI,VII,IX at the end of names
            initials = Regex.Replace(initials.Trim(), @"\s+(?:[JS]R|I{1,3}|I[VX]|VI{0,3})$", "", RegexOptions.IgnoreCase);
            // Extract up to 2 initials from the remaining cleaned name
            initials = Regex.Replace(initials, @"^(\p{L})[^\s]*(?:\s+(?:\p{L}+\s+(?=\p{L}))?(?:(\p{L})\p{L}*)?)?$", "$1$2").Trim();

            // Catches the case where the initials pattern left the cleaned name unchanged, keeping
            // only the first two characters.
            if (initials.Length > 2)
            {
                initials = initials.Substring(0, 2);
            }

            return initials.ToUpperInvariant();
        }
    }
}

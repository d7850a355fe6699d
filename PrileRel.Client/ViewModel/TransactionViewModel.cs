/*
 * Backs the sales-history screen: a search loads sales from the data service, the first sale or a
 * clicked row is shown, and that sale's non-refunded items fill a cart list grouped by product
 * name beside an HTML receipt. Refunds of one item or a whole sale, and voids, pass through a
 * Yes/No dialog and then rerun the search so the list reflects the server's state. While any
 * dialog is open BrowserVisible is false, and it is set true again afterwards. The static progress
 * controller is opened by each search and closed in that search's callback.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json.Linq;
using System;
using PrileRel.Service;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using PrileRel.Utils;
using PrileRel.Model;
using PrileRel.Client.Message;
using System.Windows.Data;
using System.Text;

namespace PrileRel.Client.ViewModel
{
    public class TransactionViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the search, refund and void calls; each one reports back through a callback
        /// that takes a result and an error.
        /// </summary>
        private IDataService _dataService;
        private ObservableCollection<ProductSaleModel> _transactions;
        private ProductSaleModel _transactionDetail;
        private ObservableCollection<ProductSaleDetailModel> _cart;
        private ProductSaleDetailModel _cartDetail;
        /// <summary>
        /// HTML receipt of the shown sale; it is set to "&amp;nbsp;" when there is no sale to show.
        /// </summary>
        private string _report;
        /// <summary>
        /// TransID and TransDate are the filters passed to every search, including the reruns after
        /// a refund or void.
        /// </summary>
        private string _transID;
        private string _transDate;
        private string _refundMsg;
        private bool _BrowserVisible;


        RelayCommand<string> _searchButtonPressCommand;
        RelayCommand<Window> _closeButtonPressCommand;
        RelayCommand<string> _refundButtonPressCommand;
        RelayCommand<ProductSaleDetailModel> _refundButtonGridPressCommand;
        RelayCommand<ProductSaleDetailModel> _printButtonGridPressCommand;
        RelayCommand<string> _printButtonPressCommand;
        RelayCommand<ProductSaleModel> _rowButtonPressCommand;

        /// <summary>
        /// Grouped view over Cart; it is rebuilt each time Cart is replaced, because a
        /// ListCollectionView stays tied to the collection it was created with.
        /// </summary>
        ListCollectionView view;

        /// <summary>
        /// Static, so every instance shares one slot, and the search callback closes whichever
        /// dialog the field holds when it runs.
        /// </summary>
        public static ProgressDialogController controller;

        public ObservableCollection<ProductSaleModel> Transactions
        {
            get
            {
                return _transactions;
            }
            set
            {
                _transactions = value;
                RaisePropertyChanged("Transactions");
            }
        }

        public ProductSaleModel TransactionDetail
        {
            get
            {
                return _transactionDetail;
            }
            set
            {
                _transactionDetail = value;
                RaisePropertyChanged("TransactionDetail");
            }
        }

        public ObservableCollection<ProductSaleDetailModel> Cart
        {
            get
            {
                return _cart;
            }
            set
            {
                _cart = value;
                RaisePropertyChanged("Cart");
            }
        }

        public ProductSaleDetailModel CartDetail
        {
            get
            {
                return _cartDetail;
            }
            set
            {
                _cartDetail = value;
                RaisePropertyChanged("CartDetail");
            }
        }

        public string Report
        {
            get
            {
                return _report;
            }
            set
            {
                _report = value;
                RaisePropertyChanged("Report");
            }
        }

        public string TransID
        {
            get
            {
                return _transID;
            }
            set
            {
                _transID = value;
                RaisePropertyChanged("TransID");
            }
        }

        public string TransDate
        {
            get
            {
                return _transDate;
            }
            set
            {
                _transDate = value;
                RaisePropertyChanged("TransDate");
            }
        }

        public string RefundMsg
        {
            get
            {
                return _refundMsg;
            }
            set
            {
                _refundMsg = value;
                RaisePropertyChanged("RefundMsg");
            }
        }

        public bool BrowserVisible
        {
            get
            {
                return _BrowserVisible;
            }
            set
            {
                _BrowserVisible = value;
                RaisePropertyChanged("BrowserVisible");
            }
        }

        /// <summary>
        /// Each setter casts with 'as', so assigning a command with a different parameter type
        /// stores null.
        /// </summary>
        public ICommand SearchButtonPressCommand
        {
            get { return _searchButtonPressCommand; }
            set { _searchButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand CloseButtonPressCommand
        {
            get { return _closeButtonPressCommand; }
            set { _closeButtonPressCommand = value as RelayCommand<Window>; }
        }

        public ICommand RefundButtonPressCommand
        {
            get { return _refundButtonPressCommand; }
            set { _refundButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand RefundButtonGridPressCommand
        {
            get { return _refundButtonGridPressCommand; }
            set { _refundButtonGridPressCommand = value as RelayCommand<ProductSaleDetailModel>; }
        }

        public ICommand PrintButtonGridPressCommand
        {
            get { return _printButtonGridPressCommand; }
            set { _printButtonGridPressCommand = value as RelayCommand<ProductSaleDetailModel>; }
        }

        public ICommand PrintButtonPressCommand
        {
            get { return _printButtonPressCommand; }
            set { _printButtonPressCommand = value as RelayCommand<string>; }
        }

        public ICommand RowButtonPressCommand
        {
            get { return _rowButtonPressCommand; }
            set { _rowButtonPressCommand = value as RelayCommand<ProductSaleModel>; }
        }

        public ListCollectionView GroupView
        {
            get { return view; }
            set
            {
                view = value;
                RaisePropertyChanged("GroupView");
            }
        }

        /// <summary>
        /// Today's date in short form becomes the default date filter for the first search. Every
        /// Can method returns true, so all the commands stay enabled.
        /// </summary>
        public TransactionViewModel(IDataService dataService)
        {
            _dataService = dataService;
            _transactions = new ObservableCollection<ProductSaleModel>();
            _cart = new ObservableCollection<ProductSaleDetailModel>();

            _searchButtonPressCommand = new RelayCommand<string>(SearchButtonPress, CanSearchButtonPress);
            _printButtonPressCommand = new RelayCommand<string>(PrintButtonPress, CanPrintButtonPress);
            _refundButtonPressCommand = new RelayCommand<string>(RefundButtonPress, CanRefundButtonPress);
            _closeButtonPressCommand = new RelayCommand<Window>(CloseButtonPress, CanCloseButtonPress);
            _rowButtonPressCommand = new RelayCommand<ProductSaleModel>(RowButtonPress, CanRowButtonPress);
            _refundButtonGridPressCommand = new RelayCommand<ProductSaleDetailModel>(RefundButtonGridPress, CanRefundButtonGridPress);
            _printButtonGridPressCommand = new RelayCommand<ProductSaleDetailModel>(PrintButtonGridPress, CanPrintButtonGridPress);

            TransDate = DateTime.Now.ToShortDateString();
            BrowserVisible = true;
        }

        private bool CanRefundButtonGridPress(ProductSaleDetailModel arg)
        {
            return true;
        }

        /// <summary>
        /// Refunds a single cart line after confirmation; the dialog shows the line's price with
        /// two decimals, so 4.5 prints as $4.50. On success the search reruns with the current
        /// filters; on an error nothing is refreshed or reported.
        /// </summary>
        private async void RefundButtonGridPress(ProductSaleDetailModel obj)
        {
            // Hidden while the dialog is open and shown again once it closes, whatever the answer.
            BrowserVisible = false;
            var result = await DialogCordinator.ShowMessageAsync(this, string.Empty, string.Format("${0:0.00} wil be refunded, Are you sure you want to refund '{1}' ?", obj.Price, obj.ProductName),
                MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" });
            BrowserVisible = true;
            if (result == MessageDialogResult.Affirmative)
            {
                _dataService.RefundAsync(async (result1, err) =>
                {
                    if (null == err)
                    {
                        SearchButtonPress(string.Empty);
                    }
                }, Mode.Standalone, obj);
            }
        }

        private bool CanPrintButtonGridPress(ProductSaleDetailModel arg)
        {
            return true;
        }

        /// <summary>
        /// The row argument is not used; the whole selected sale goes out under the GenerateReceipt
        /// token to any receiver registered for it.
        /// </summary>
        private void PrintButtonGridPress(ProductSaleDetailModel obj)
        {
            Messenger.Default.Send<ProductSaleModel>(TransactionDetail, Events.GenerateReceipt);
        }

        private bool CanRowButtonPress(ProductSaleModel arg)
        {
            return true;
        }

        /// <summary>
        /// Shows a clicked sale. Its HTML is built once and cached on the sale, so later clicks on
        /// the same sale reuse it. A null argument only blanks the report.
        /// </summary>
        private void RowButtonPress(ProductSaleModel obj)
        {
            if (null != obj)
            {
                if (string.IsNullOrEmpty(obj.Report))
                    obj.Report = GenerateHTML(obj);
                // Setting a placeholder first raises two change notifications, so the report
                // binding receives a new value even when the same HTML is set again.
                Report = "&nbsp;";
                Report = obj.Report;
                // Refunded items are dropped, so the cart lists only what can still be refunded.
                Cart = new ObservableCollection<ProductSaleDetailModel>(obj.Details.Where(s => s.Refunded == false).ToList());
                GroupView = new ListCollectionView(Cart);
                // Grouping here is by ProductName, while the receipt groups rows by ProductID.
                GroupView.GroupDescriptions.Add(new PropertyGroupDescription("ProductName"));
            }
            else
                Report = "&nbsp;";
        }

        private bool CanCloseButtonPress(Window arg)
        {
            return true;
        }

        /// <summary>
        /// Expects the window to close as the command parameter.
        /// </summary>
        private void CloseButtonPress(Window obj)
        {
            obj.Close();
        }

        private bool CanRefundButtonPress(string arg)
        {
            return true;
        }

        /// <summary>
        /// Acts on TransactionDetail and does nothing when it is null. A parameter of "refund" asks
        /// to refund the sale and any other value asks to void it; the same test is passed to
        /// VoidAsync as its flag.
        /// </summary>
        private async void RefundButtonPress(string obj)
        {
            if (null != TransactionDetail)
            {
                BrowserVisible = false;
                // For a refund the amount shown is the sum of the non-refunded cart prices, so
                // items at 5.00 and 7.50 give "$12.50 will be refunded".
                var result = await DialogCordinator.ShowMessageAsync(this, string.Empty, (!string.IsNullOrEmpty(obj) && obj == "refund") ?
                    string.Format("${0:0.00} will be refunded, Are you sure you want to refund the transaction ? ", Cart.Where(s => s.Refunded == false).Sum(s => s.Price)) : "Are you sure you want to void this transaction ?",
                    MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" });
                BrowserVisible = true;
                if (result == MessageDialogResult.Affirmative)
                {
                    _dataService.VoidAsync(async (result1, err) =>
                    {
                        if (null == err)
                        {
                            // As with the single-item refund, success reruns the search and an
                            // error leaves the screen unchanged.
                            SearchButtonPress(string.Empty);
                        }
                    }, Mode.Standalone, TransactionDetail, obj == "refund");
                }
            }
        }

        private bool CanPrintButtonPress(string arg)
        {
            return true;
        }

        private void PrintButtonPress(string obj)
        {

        }

        private static bool CanSearchButtonPress(string button)
        {
            return true;
        }

        /// <summary>
        /// Public so other code can trigger a reload. The cart and selection are cleared before the
        /// call, so the screen stays empty until the callback fills it.
        /// </summary>
        public async void SearchButtonPress(string button)
        {
            Cart = new ObservableCollection<ProductSaleDetailModel>();
            GroupView = new ListCollectionView(Cart);
            GroupView.GroupDescriptions.Add(new PropertyGroupDescription("ProductName"));
            TransactionDetail = null;
            BrowserVisible = false;
            // Shown before the data call starts and closed only inside the callback.
            controller = await DialogCordinator.ShowProgressAsync(this, "Fetching Sales History", "Please wait...");
            controller.SetIndeterminate();
            _dataService.ShowTransactionsAsync(async (result, err) =>
            {
                try
                {
                    // On error the previous Transactions stay in place, and only the dialog closes
                    // and the report view returns.
                    if (null == err)
                    {
                        // Reset first, so a status other than "ok" yields an empty list instead of
                        // stale data.
                        Transactions = new ObservableCollection<ProductSaleModel>();
                        if (result.status == "ok")
                        {
                            Transactions = new ObservableCollection<ProductSaleModel>(result.data);
                        }

                        if (Transactions.Count > 0)
                        {
                            TransactionDetail = Transactions[0];
                            Cart = new ObservableCollection<ProductSaleDetailModel>(Transactions[0].Details.Where(s => s.Refunded == false).ToList());
                            GroupView = new ListCollectionView(Cart);
                            GroupView.GroupDescriptions.Add(new PropertyGroupDescription("ProductName"));
                            // Taken from all details, refunded ones included, unlike the cart.
                            CartDetail = Transactions[0].Details.FirstOrDefault();
                            // Built directly here; only RowButtonPress stores the HTML on the
                            // sale's Report.
                            Report = GenerateHTML(TransactionDetail);
                        }
                        else
                        {
                            // With no sales, fresh empty objects are set so the bindings show
                            // blanks rather than the previous sale.
                            TransactionDetail = new ProductSaleModel();
                            Cart = new ObservableCollection<ProductSaleDetailModel>();
                            CartDetail = new ProductSaleDetailModel();
                            Report = "&nbsp;";
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Any exception thrown in the block above is discarded, so this line is still
                // reached: the progress dialog closes and the report view comes back.
                await controller.CloseAsync();
                BrowserVisible = true;
            }, Mode.Standalone, TransID, TransDate);
        }

        /// <summary>
        /// Builds the receipt table. The header rows carry the client name and cashier name from
        /// AppSettings plus the sale's date and transaction ID, the body rows come from
        /// non-refunded items, and the footer rows follow.
        /// </summary>
        public string GenerateHTML(ProductSaleModel tdModel)
        {
            var strBuilder = new StringBuilder();
            strBuilder.Append("<table border=\"0\" width=\"100%\" style=\"font-size:14px\">");
            strBuilder.Append("<thead>");
            strBuilder.Append("<tr>");
            strBuilder.Append("	<td colspan=\"5\" align=\"center\" style=\"text-align:center;\">&nbsp;<br>");
            strBuilder.AppendFormat("		<span style=\"font-size:1.4em\">{0}</span><br>", AppSettings.CLIENT_NAME);
            strBuilder.Append("	</td>");
            strBuilder.Append("</tr>");
            strBuilder.Append("<tr>");
            strBuilder.Append("	<td colspan=\"5\" align=\"right\">");
            strBuilder.AppendFormat("		{0}", tdModel.Date);
            strBuilder.Append("	</td>");
            strBuilder.Append("</tr>");
            strBuilder.Append("<tr>");
            strBuilder.Append("	<td></td>	");
            strBuilder.AppendFormat("	<td colspan=\"4\" align=\"right\">Trans ID : {0}</td>", tdModel.TransactionID);
            strBuilder.Append("</tr>");
            strBuilder.Append("<tr>");
            strBuilder.Append("	<th></th>");
            strBuilder.AppendFormat("	<td colspan=\"4\" align=\"right\">Cashier : {0}</td>", AppSettings.EMPLOYEE_NAME);
            strBuilder.Append("</tr>");
            strBuilder.Append("<tr>");
            strBuilder.Append("	<th colspan=\"5\">&nbsp;</th>");
            strBuilder.Append("</tr>");
            strBuilder.Append("<tr>");
            strBuilder.Append("	<th width=\"10%\" style=\"text-align:left;\">No.</th>");
            strBuilder.Append("	<th width=\"30%\" style=\"text-align:left;\">Ticket</th>");
            strBuilder.Append("	<th width=\"20%\" style=\"text-align:left;\">Price</th>");
            strBuilder.Append("	<th width=\"20%\" style=\"text-align:left;\">Qty</th>");
            strBuilder.Append("	<th width=\"20%\" style=\"text-align:right;\">Total</th>");
            strBuilder.Append("</tr>");
            strBuilder.Append("</thead>");
            strBuilder.Append("<tbody>");
            int counter = 0;
            // Items are grouped by ProductID, and each group becomes one row priced from its first
            // item; three items of one product at 2.50 give Qty 3 and Total $7.50.
            foreach (var salesitem in tdModel.Details.Where(s => s.Refunded == false).GroupBy(s => s.ProductID).ToList())
            {
                if (salesitem.Count() > 0)
                {
                    var item = salesitem.First();
                    strBuilder.Append("<tr>");
                    // The assignment expression both increments counter and yields the new value,
                    // so rows are numbered from 1.
                    strBuilder.AppendFormat("	<td width=\"10%\" align=\"left\">{0}</td>", counter = counter + 1);
                    strBuilder.AppendFormat("	<td width=\"30%\" align=\"left\">{0}</td>", item.ProductName);
                    strBuilder.AppendFormat("	<td width=\"20%\" align=\"left\">${0:0.00}</td>", item.Price);
                    strBuilder.AppendFormat("	<td width=\"20%\" align=\"left\">{0}</td>", salesitem.Count());
                    strBuilder.AppendFormat("	<td width=\"20%\" align=\"right\">${0:0.00}</td>", (item.Price * salesitem.Count()));
                    strBuilder.Append("</tr>");
                }
            }
            strBuilder.Append("</tbody>");
            strBuilder.Append("<tfoot>");

            // The credit, cash and change rows appear only when their amount is above zero.
            if (tdModel.CreditRendered > 0)
            {
                strBuilder.Append("<tr>");
                strBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong>Credit:</strong></td>");
                strBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", tdModel.CreditRendered);
                strBuilder.Append("</tr>");
            }

            if (tdModel.CashRendered > 0)
            {
                strBuilder.Append("<tr>");
                strBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong>Cash:</strong></td>");
                strBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", tdModel.CashRendered);
                strBuilder.Append("</tr>");
            }

            if (tdModel.ChangeAmount > 0)
            {
                strBuilder.Append("<tr>");
                strBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong>Change:</strong></td>");
                strBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", tdModel.ChangeAmount);
                strBuilder.Append("</tr>");
            }

            strBuilder.Append("<tr>");
            strBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong>Total:</strong></td>");
            // Total is the sum of each non-refunded item's own price and is computed apart from
            // the tendered amounts above it.
            strBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", tdModel.Details.Where(s => s.Refunded == false).Sum(s => s.Price));
            strBuilder.Append("</tr>");
            strBuilder.Append("</tfoot>");
            strBuilder.Append("</table>");
            return strBuilder.ToString();
        }
    }
}

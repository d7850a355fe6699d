/*
 * Builds a sales summary as an HTML string and closes the summary window with either a logout or a
 * cash-out message. LoadTx asks the data service for today's transactions and, on success, passes
 * them to GenerateHTML, whose result lands in Report for the view to bind. GenerateHTML groups
 * sale details by product into table rows and accumulates cash, credit, refund and void totals. It
 * then writes a footer that derives the grand total and the expected cash out. The two window
 * commands both close the window they receive and use its Tag to pick what they send.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls.Dialogs;
using PrileRel.Model;
using PrileRel.Service;
using PrileRel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace PrileRel.Client.ViewModel
{
    public class SummaryViewModel : BaseViewModel
    {
        private IDataService _dataService;
        /// <summary>
        /// Bound visibility flag, set true in the constructor and again at the end of each LoadTx
        /// callback.
        /// </summary>
        private bool _BrowserVisible;
        private PrinterModel _printer;
        private string _report;

        private RelayCommand<Window> _closeButtonPressCommand;
        private RelayCommand<Window> _CashoutButtonPressCommand;
        public static ProgressDialogController controller = null;

        public bool BrowserVisible
        {
            get { return _BrowserVisible; }
            set
            {
                _BrowserVisible = value;
                RaisePropertyChanged("BrowserVisible");
            }
        }
        public PrinterModel Printer
        {
            get { return _printer; }
            set
            {
                _printer = value;
                RaisePropertyChanged("Printer");
            }
        }

        public string Report
        {
            get { return _report; }
            set
            {
                _report = value;
                RaisePropertyChanged("Report");
            }
        }

        public System.Windows.Input.ICommand CloseButtonPressCommand
        {
            get { return _closeButtonPressCommand; }
            set { _closeButtonPressCommand = value as RelayCommand<Window>; }
        }

        public System.Windows.Input.ICommand CashoutButtonPressCommand
        {
            get { return _CashoutButtonPressCommand; }
            set { _CashoutButtonPressCommand = value as RelayCommand<Window>; }
        }
        public SummaryViewModel(IDataService dataService)
        {
            _dataService = dataService;
            // Both can-execute predicates return true, so the window commands are always enabled
            // and expect the window itself as the command parameter.
            _CashoutButtonPressCommand = new RelayCommand<Window>(CashoutButtonPress, CanCashoutButtonPress);
            _closeButtonPressCommand = new RelayCommand<Window>(CloseButtonPress, CanCloseButtonPress);

            BrowserVisible = true;
        }

        public void LoadTx()
        {
            // The callback runs when the service finishes; when err is not null, Report keeps its
            // previous value.
            _dataService.ShowTransactionsAsync(async (result, err) =>
                {
                    // Any exception thrown while building the HTML is caught here, leaving Report
                    // unchanged while still reaching the BrowserVisible step.
                    try
                    {
                        if (err == null)
                        {
                            Report = GenerateHTML(result.data);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    BrowserVisible = true;
                }, Mode.TodayOnly, string.Empty, string.Empty, true);
        }

        /// <summary>
        /// Requires a non-null list; an empty list yields only the header rows. The header reads
        /// from AppSettings.CASHIN when it is set and otherwise from LAST_CASHIN, which must then
        /// be non-null because its fields are read unconditionally.
        /// </summary>
        public string GenerateHTML(List<ProductSaleModel> tdModels)
        {
            // Cashout is true while a current cash-in exists. The extra Cash out header row below
            // is written only when it is false, that is, when ci came from LAST_CASHIN.
            bool Cashout = true;
            if (AppSettings.CASHIN == null) { Cashout = false; }
            CashinModel ci = (Cashout ? AppSettings.CASHIN : AppSettings.LAST_CASHIN);

            // The title text is the same in both cases.
            string cashout = "Cash Out";
            StringBuilder htmlBuilder = new StringBuilder();
            htmlBuilder.Append("<font face=\"verdana\" color=\"green\">");
            htmlBuilder.Append("<table border=\"0\" style=\"font-size:14px;width:100%\">");
            htmlBuilder.Append("<thead>");
            htmlBuilder.Append("<tr>");
            htmlBuilder.Append("	<td colspan=\"5\" align=\"center\" style=\"text-align:center;\">&nbsp;<br>");
            htmlBuilder.AppendFormat("		<span style=\"font-size:1.6em;font-weight:bold;\">{0}</span><br>", cashout);
            htmlBuilder.Append("		<span style=\"font-size:1.6em;font-weight:bold;\">Summary</span><br>");
            htmlBuilder.AppendFormat("		<span style=\"font-size:1.2em;font-weight:bold;\">{0}</span>", DateTime.Now.ToLocalTime());
            htmlBuilder.Append("	</td>");
            htmlBuilder.Append("</tr>");
            htmlBuilder.Append("	<td colspan=\"5\">&nbsp;</td>");

            htmlBuilder.Append("<tr>");
            htmlBuilder.Append("	<td></td>	");
            htmlBuilder.AppendFormat("	<td colspan=\"4\" align=\"right\"><span style=\"font-weight:bold;\">Seller:</span> {0}</td>", AppSettings.EMPLOYEE_NAME);
            htmlBuilder.Append("</tr>");

            htmlBuilder.Append("<tr>");
            htmlBuilder.Append("	<td></td>");
            // DateIn goes through Convert.ToDateTime and then to local time. A value that Convert
            // cannot turn into a DateTime throws and aborts the whole report.
            htmlBuilder.AppendFormat("	<td colspan=\"4\" align=\"right\"><span style=\"font-weight:bold;\">Cash in:</span> ${0} @ {1}</td>", ci.AmountIn, Convert.ToDateTime(ci.DateIn).ToLocalTime());
            htmlBuilder.Append("</tr>");

            if (!Cashout)
            {
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td></td>");
                htmlBuilder.AppendFormat("	<td colspan=\"4\" align=\"right\"><span style=\"font-weight:bold;\">Cash out:</span> ${0} @ {1}</td>", ci.AmountOut, Convert.ToDateTime(ci.DateOut).ToLocalTime());
                htmlBuilder.Append("</tr>");
            }


            htmlBuilder.Append("<tr>");
            htmlBuilder.Append("	<td colspan=\"5\">&nbsp;</td>");
            htmlBuilder.Append("</tr>");
            htmlBuilder.Append("<tr>");
            htmlBuilder.Append("	<th width=\"10%\" style=\"text-align:left;\">No.</th>");
            htmlBuilder.Append("	<th width=\"50%\" style=\"text-align:left;\">Ticket</th>");
            htmlBuilder.Append("	<th width=\"15%\" style=\"text-align:center;\">Price</th>");
            htmlBuilder.Append("	<th width=\"10%\" style=\"text-align:right;\">Qty</th>");
            htmlBuilder.Append("	<th width=\"15%\" style=\"text-align:right;\">Total</th>");
            htmlBuilder.Append("</tr>");
            htmlBuilder.Append("</thead>");
            htmlBuilder.Append("<tbody>");

            if (tdModels.Count > 0)
            {
                int rowcounter = 0;
                // voids sums every detail price on inactive sales, taken over the whole list
                // before the loop runs.
                decimal creditsalestotal = 0,
                        cashsalestotal = 0,
                        voids = tdModels.Where(s => !s.IsActive).Sum(s => s.Details.Sum(x => x.Price)),
                        total = 0,
                        refunds = 0;
                int refundcount = 0;

                // A sale enters credits or cashes when the respective rendered amount is positive;
                // a sale with both lands in both lists.
                var credits = tdModels.Where(s => s.CreditRendered > 0).ToList();
                var cashes = tdModels.Where(s => s.CashRendered > 0).ToList();
                // Flattens every sale's details and groups them by ProductID, so one table row
                // stands for one product across all sales, inactive ones included.
                var tickets = tdModels.SelectMany(s => s.Details).GroupBy(s => s.ProductID).ToList();

                foreach (var ticketgrp in tickets)
                {
                    if (ticketgrp.Count() > 0)
                    {
                        // Price shows the first detail's price while Total sums every detail, so
                        // three details at 5.00 print Qty 3 and Total $15.00. Differing prices
                        // within one product would make Total differ from Price times Qty.
                        var ticket = ticketgrp.First();
                        htmlBuilder.Append("<tr>");
                        htmlBuilder.AppendFormat("	<td width=\"10%\" align=\"left\">{0}.</td>", ++rowcounter);
                        htmlBuilder.AppendFormat("	<td width=\"50%\" align=\"left\">{0}</td>", ticket.ProductName);
                        htmlBuilder.AppendFormat("	<td width=\"15%\" align=\"center\">${0:0.00}</td>", ticket.Price);
                        htmlBuilder.AppendFormat("	<td width=\"10%\" align=\"right\">{0}</td>", ticketgrp.Count());
                        htmlBuilder.AppendFormat("	<td width=\"15%\" align=\"right\">${0:0.00}</td>", ticketgrp.Sum(s => s.Price));
                        htmlBuilder.Append("</tr>");
                    }

                    foreach (var ticket in ticketgrp)
                    {
                        // Details are matched to their sale by comparing ProductSaleID with the
                        // sale's LocalKey. A detail whose sale rendered both cash and credit adds
                        // its price to both totals, and one matching neither adds to no sales
                        // total.
                        if (cashes.Any(s => s.LocalKey == ticket.ProductSaleID))
                        {
                            cashsalestotal += ticket.Price;
                        }

                        if (credits.Any(s => s.LocalKey == ticket.ProductSaleID))
                        {
                            creditsalestotal += ticket.Price;
                        }

                        // Refunds are counted and summed independently of the cash or credit
                        // match, so a refunded ticket also stays in its sales total and is
                        // subtracted again in the footer.
                        if (ticket.Refunded)
                        {
                            refunds += ticket.Price;
                            refundcount++;
                        }
                        total += ticket.Price;
                    }

                }

                htmlBuilder.Append("</tbody>");
                htmlBuilder.Append("<tfoot>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"5\" align=\"right\">&nbsp;</td>");
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong style=\"text-align:right !important;\">Credit Sales:</strong></td>");
                htmlBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", creditsalestotal);
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong style=\"text-align:right !important;\">Cash Sales:</strong></td>");
                htmlBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", cashsalestotal);
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong style=\"text-align:right !important;\">Total Voids:</strong></td>");
                htmlBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", voids);
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong style=\"text-align:right !important;\">Total Refunds:</strong></td>");
                htmlBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", refunds);
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"5\" align=\"right\">---------------------------------</td>");
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong style=\"text-align:right !important;\">Grand Total:</strong></td>");
                // Grand total is sales minus refunds minus voids; cash 30.00, credit 20.00,
                // refunds 5.00 and voids 10.00 give 35.00. Void prices can also sit inside the
                // cash or credit totals, since inactive sales are not filtered out of those lists.
                htmlBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", ((cashsalestotal + creditsalestotal) - refunds - voids));
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong>Cash In:</strong></td>");
                htmlBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", ci.AmountIn);
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"5\" align=\"right\">---------------------------------</td>");
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"4\" align=\"right\"><strong>Cash Out:</strong></td>");
                // Expected cash out adds the cash-in amount to the grand total; with AmountIn
                // 100.00 and the figures above, it prints 135.00.
                htmlBuilder.AppendFormat("	<td align=\"right\"><strong>${0:0.00}</strong></td>", ci.AmountIn + (cashsalestotal + creditsalestotal) - refunds - voids);
                htmlBuilder.Append("</tr>");
                htmlBuilder.Append("<tr>");
                htmlBuilder.Append("	<td colspan=\"5\" align=\"right\">---------------------------------</td>");
                htmlBuilder.Append("</tr>");
            }
            // These closing tags are written whether or not the list had rows.
            htmlBuilder.Append("</tfoot>");
            htmlBuilder.Append("</table>");
            htmlBuilder.Append("</font>");
            return htmlBuilder.ToString();
        }

        private bool CanRefundButtonGridPress(ProductSaleDetailModel arg)
        {
            return true;
        }

        private bool CanRowButtonPress(ProductSaleModel arg)
        {
            return true;
        }

        private bool CanCloseButtonPress(Window arg)
        {
            return true;
        }
        /// <summary>
        /// Closes the given window first. A window with no Tag also logs the user out by clearing
        /// IsLogin and broadcasting it as a bool message with no token, while a tagged window just
        /// closes.
        /// </summary>
        private void CloseButtonPress(Window obj)
        {
            obj.Close();

            if (obj.Tag == null)
            {
                BaseViewModel.IsLogin = false;
                Messenger.Default.Send<bool>(BaseViewModel.IsLogin);
            }
        }

        private bool CanCashoutButtonPress(Window arg)
        {
            return true;
        }
        /// <summary>
        /// Also closes first, then sends a CashOut message whose text is "logout" for an untagged
        /// window and "cashout" for a tagged one, so the receiver can tell the two flows apart.
        /// </summary>
        private void CashoutButtonPress(Window obj)
        {
            obj.Close();

            if (obj.Tag == null)
            {
                Messenger.Default.Send<string>("logout", PrileRel.Client.Message.Events.CashOut);
            }
            else
            {
                Messenger.Default.Send<string>("cashout", PrileRel.Client.Message.Events.CashOut);
            }
        }
    }
}

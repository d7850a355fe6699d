/*
 * Code-behind for a transaction view. It prints the embedded web report and switches between two
 * layouts: one that shows the report, and one where the refund panel takes over the report's
 * space. The toggle's only state is which of the two buttons is currently visible.
 */
using mshtml;
using System.Windows;
using System.Windows.Controls;

namespace PrileRel.Client.View
{
    public partial class Tx : UserControl
    {
        public Tx()
        {
            InitializeComponent();
            // This is set after InitializeComponent because the named grid does not exist before
            // that call.
            datagrid_refund.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Document is not an IHTMLDocument2 until the WebBrowser has loaded a page, so until
            // then printing is skipped.
            IHTMLDocument2 htmlDocument = wbReport.Document as IHTMLDocument2;
            if (htmlDocument == null)
                return;
            // The stylesheet applies only inside an @media print block, so printed body text
            // becomes 10pt and the on-screen report keeps its size.
            htmlDocument.createStyleSheet("", 0).cssText = "@media print{ body { font-size: 10pt } }";
            htmlDocument.execCommand("Print", false, null);
        }

        // choosing a sale shows it, as RowButtonPressCommand does
        private void datagrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as ViewModel.TransactionViewModel).RowButtonPressCommand.Execute(datagrid.SelectedItem);
        }

        private void btnMaximizeOrMinimize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A collapsed btnMinimize means the report layout is showing, so this branch enlarges
            // the refund panel; the buttons are swapped at the end of each branch so the next
            // click takes the other branch.
            if(btnMinimize.Visibility == Visibility.Collapsed)
            {
                //Window not maximize
                wbReport.Visibility = System.Windows.Visibility.Collapsed;
                spRefund.SetValue(Grid.RowProperty, 1);
                spRefund.SetValue(Grid.RowSpanProperty,2);
                datagrid_refund.Height = 530;
                btnMaximize.Visibility = Visibility.Collapsed;
                btnMinimize.Visibility = Visibility.Visible;
            }
            else
            {
                //Window maximized
                wbReport.Visibility = Visibility.Visible;
                // spRefund goes back to row 2 alone and its grid shrinks, freeing the row above it
                // for the report.
                spRefund.SetValue(Grid.RowProperty,2);
                spRefund.SetValue(Grid.RowSpanProperty,1);
                datagrid_refund.Height = 130;
                btnMaximize.Visibility = Visibility.Visible;
                btnMinimize.Visibility = Visibility.Collapsed;            
            }
        }
    }
}

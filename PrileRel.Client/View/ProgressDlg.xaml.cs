/*
 * Builds a MahApps custom dialog from its markup and fills in its fixed wait message.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace PrileRel.Client.View
{
    /// <summary>
    /// Interaction logic for ProgressDlg.xaml
    /// </summary>
    public partial class ProgressDlg : CustomDialog
    {
        public ProgressDlg()
        {
            InitializeComponent();
            // The message box only exists after InitializeComponent, so this must follow it.
            tbMessage.Text = "Please wait...";
         }

        
    }
}

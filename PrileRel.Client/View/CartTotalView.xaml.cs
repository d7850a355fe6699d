using System.Windows.Controls;
using PrileRel.Client.Helpers;

namespace PrileRel.Client.View
{
    /// <summary>
    /// Interaction logic for CartTotalView.xaml
    /// </summary>
    public partial class CartTotalView : UserControl
    {
        /// <summary>
        /// Constructors
        /// </summary>
        public CartTotalView()
        {
            // Builds the control tree from XAML; code touching named elements must follow.
            InitializeComponent();
        }
    }
}

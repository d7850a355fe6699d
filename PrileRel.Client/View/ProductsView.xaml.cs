using System.Windows.Controls;

namespace PrileRel.Client.View
{
    /// <summary>
    /// Interaction logic for ProductsView.xaml
    /// </summary>
    public partial class ProductsView : UserControl
    {
        /// <summary>
        /// The constructor only builds the XAML-defined content; this view adds no code-behind
        /// logic.
        /// </summary>
        public ProductsView()
        {
            InitializeComponent();
        }
    }
}

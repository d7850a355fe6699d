/*
 * Loads the cart control's markup, then sets its height to the primary screen height; the 1.0
 * factor leaves it unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrileRel.Client.View
{
    /// <summary>
    /// Interaction logic for CartView.xaml
    /// </summary>
    public partial class CartView : UserControl
    {
        public CartView()
        {
            InitializeComponent();
            Height = SystemParameters.PrimaryScreenHeight*1.0;
           
        }

       

    }
}

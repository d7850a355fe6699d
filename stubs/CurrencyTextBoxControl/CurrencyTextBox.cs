// Stand-in for the CurrencyTextBox control (its package is not served here): a TextBox that shows
// its bindable decimal Number as currency.
using System.Windows;
using System.Windows.Controls;

namespace CurrencyTextBoxControl
{
    public class CurrencyTextBox : TextBox
    {
        public static readonly DependencyProperty NumberProperty = DependencyProperty.Register(
            "Number", typeof(decimal), typeof(CurrencyTextBox),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNumberChanged));

        public CurrencyTextBox()
        {
            IsReadOnly = true;
            Text = Number.ToString("C");
        }

        public decimal Number
        {
            get { return (decimal)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        private static void OnNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CurrencyTextBox)d).Text = ((decimal)e.NewValue).ToString("C");
        }
    }
}

using System.Windows.Controls;

namespace PrileRel.Client.View
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : UserControl
    {
        /// <summary>
        /// The constructor only builds the XAML-defined content; this view adds no code-behind
        /// logic.
        /// </summary>
        public ConfigurationView()
        {
            InitializeComponent();
        }
    }
}

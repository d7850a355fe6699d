/*
 * Hosts the settings control, whose constructor only loads the layout defined in markup, adding no
 * behaviour in code.
 */
using System.Windows;
using System.Windows.Controls;
using PrileRel.Client.Helpers;

namespace PrileRel.Client.View
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}

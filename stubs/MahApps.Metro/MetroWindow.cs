// Plain stand-in for MahApps.Metro's MetroWindow (the UI library is not served here): a plain Window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Empty here, so a plain Window; MahApps.Metro's MetroWindow draws its own title bar.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}

/*
 * Shows an HTML string in a WebBrowser through an attached property: each change, made in code or
 * by a binding, runs OnHtmlChanged, which loads that string as the browser's document.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrileRel.Client.Helpers
{
    // WebBrowser has no bindable HTML: this attached property shows an HTML string in it.
    public static class WebBrowserHelper
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
            "Html", typeof(string), typeof(WebBrowserHelper), new PropertyMetadata(OnHtmlChanged));

        public static string GetHtml(DependencyObject d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(DependencyObject d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        /// <summary>
        /// A null or empty value loads a lone non-breaking space, so the previous page is still
        /// replaced by a blank one.
        /// </summary>
        private static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WebBrowser)d).NavigateToString(string.IsNullOrEmpty((string)e.NewValue) ? "&nbsp;" : (string)e.NewValue);
        }
    }
}

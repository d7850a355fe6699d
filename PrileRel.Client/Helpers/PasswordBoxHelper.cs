/*
 * Pushes a string into a PasswordBox through an attached property: each change, made in code or by
 * a binding, runs OnPasswordChanged, which writes the new text into the box. Nothing here listens
 * to the box, so typed text is not written back.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrileRel.Client.Helpers
{
    // PasswordBox.Password can't be bound: this attached property shows a bound value in it, masked.
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(PasswordBoxHelper), new PropertyMetadata(OnPasswordChanged));

        public static string GetPassword(DependencyObject d)
        {
            return (string)d.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject d, string value)
        {
            d.SetValue(PasswordProperty, value);
        }

        /// <summary>
        /// Null becomes an empty string, so clearing the bound value empties the box.
        /// </summary>
        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PasswordBox)d).Password = (string)e.NewValue ?? string.Empty;
        }
    }
}

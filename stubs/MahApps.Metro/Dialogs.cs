// Plain stand-in for MahApps.Metro's dialogs (the UI library is not served here): messages are shown
// with WPF's MessageBox, progress in a small window of its own.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; }
        public string NegativeButtonText { get; set; }
    }

    public class CustomDialog : ContentControl
    {
    }

    public interface IDialogCoordinator
    {
        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);

        Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message);

        MessageDialogResult ShowModalMessageExternal(object context, string title, string message);
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        /// <summary>
        /// The settings argument is ignored here, so custom button texts never appear, unlike
        /// MahApps, which labels the buttons from AffirmativeButtonText and NegativeButtonText;
        /// context is ignored as well, so the box is not tied to any window.
        /// </summary>
        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message, MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            return Task.FromResult(Show(title, message, style));
        }

        public Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message)
        {
            return Task.FromResult(Application.Current.Dispatcher.Invoke(() => new ProgressDialogController(title, message)));
        }

        public MessageDialogResult ShowModalMessageExternal(object context, string title, string message)
        {
            return Show(title, message, MessageDialogStyle.Affirmative);
        }

        private static MessageDialogResult Show(string title, string message, MessageDialogStyle style)
        {
            var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var result = Application.Current.Dispatcher.Invoke(() => MessageBox.Show(string.IsNullOrEmpty(message) ? title : message, title, buttons));
            return result == MessageBoxResult.No ? MessageDialogResult.Negative : MessageDialogResult.Affirmative;
        }
    }

    public class ProgressDialogController
    {
        private readonly Window _window;
        private readonly ProgressBar _progress = new ProgressBar { Height = 12 };

        public ProgressDialogController(string title, string message)
        {
            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = message });
            panel.Children.Add(_progress);
            _window = new Window
            {
                Title = title,
                Content = panel,
                Width = 320,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            _window.Show();
        }

        public void SetIndeterminate()
        {
            _window.Dispatcher.Invoke(() => _progress.IsIndeterminate = true);
        }

        public Task CloseAsync()
        {
            _window.Dispatcher.Invoke(() => _window.Close());
            return Task.CompletedTask;
        }
    }
}

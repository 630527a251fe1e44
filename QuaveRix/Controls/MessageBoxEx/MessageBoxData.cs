using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace QuaveRix.Controls.MessageBoxEx
{
    /// <summary>
    /// Settings of one message box and the code that shows it as a small modal window.
    /// </summary>
    public class MessageBoxData
    {
        public string Message { get; set; } = string.Empty;

        public string Caption { get; set; } = string.Empty;

        public MessageBoxButton Buttons { get; set; } = MessageBoxButton.OK;

        public MessageBoxImage Image { get; set; } = MessageBoxImage.None;

        public Window Owner { get; set; }

        public string OkButtonCaption { get; set; } = "OK";

        public string CancelButtonCaption { get; set; } = "Cancel";

        public string YesButtonCaption { get; set; } = "Yes";

        public string NoButtonCaption { get; set; } = "No";

        /// <summary>
        /// Shows the box modally and returns the clicked button's result, or None when the
        /// window is closed without a click.
        /// </summary>
        public MessageBoxResult ShowMessageBox()
        {
            var result = MessageBoxResult.None;
            var window = new Window
            {
                Title = Caption,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            var owner = Owner ?? GetActiveWindow();
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            var body = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16) };
            var icon = GetIcon(Image);
            if (icon != null)
            {
                body.Children.Add(new System.Windows.Controls.Image
                {
                    Source = icon.ToImageSource(),
                    Width = 32,
                    Height = 32,
                    Margin = new Thickness(0, 0, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top
                });
            }
            body.Children.Add(new TextBlock { Text = Message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420, VerticalAlignment = VerticalAlignment.Center });

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(16, 0, 16, 16) };
            var isFirst = true;
            foreach (var (caption, buttonResult) in GetButtons())
            {
                var button = new Button
                {
                    Content = caption,
                    MinWidth = 80,
                    Margin = new Thickness(8, 0, 0, 0),
                    IsDefault = isFirst,
                    IsCancel = buttonResult == MessageBoxResult.Cancel
                };
                button.Click += (_, _) =>
                {
                    result = buttonResult;
                    window.Close();
                };
                buttons.Children.Add(button);
                isFirst = false;
            }

            var root = new StackPanel();
            root.Children.Add(body);
            root.Children.Add(buttons);
            window.Content = root;

            window.ShowDialog();
            return result;
        }

        private IEnumerable<(string, MessageBoxResult)> GetButtons()
        {
            if (Buttons == MessageBoxButton.YesNo || Buttons == MessageBoxButton.YesNoCancel)
            {
                yield return (YesButtonCaption, MessageBoxResult.Yes);
                yield return (NoButtonCaption, MessageBoxResult.No);
            }
            else
            {
                yield return (OkButtonCaption, MessageBoxResult.OK);
            }

            if (Buttons == MessageBoxButton.OKCancel || Buttons == MessageBoxButton.YesNoCancel)
            {
                yield return (CancelButtonCaption, MessageBoxResult.Cancel);
            }
        }

        private static System.Drawing.Icon GetIcon(MessageBoxImage image)
        {
            // Error, Hand and Stop share one value, as do Warning and Exclamation, and
            // Information and Asterisk.
            switch (image)
            {
                case MessageBoxImage.Error:
                    return System.Drawing.SystemIcons.Error;
                case MessageBoxImage.Question:
                    return System.Drawing.SystemIcons.Question;
                case MessageBoxImage.Warning:
                    return System.Drawing.SystemIcons.Warning;
                case MessageBoxImage.Information:
                    return System.Drawing.SystemIcons.Information;
                default:
                    return null;
            }
        }

        private static Window GetActiveWindow()
        {
            var handle = UnsafeNativeCalls.GetActiveWindow();
            return Application.Current?.Windows.OfType<Window>()
                .FirstOrDefault(window => new WindowInteropHelper(window).Handle == handle);
        }
    }
}

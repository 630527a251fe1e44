// Stand-in for MaterialDesignThemes.Wpf's DialogHost: shows dialog content as an overlay over its own content.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        public static readonly DependencyProperty IdentifierProperty =
            DependencyProperty.Register(nameof(Identifier), typeof(object), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(DialogHost));

        public static readonly DependencyProperty DialogContentProperty =
            DependencyProperty.Register(nameof(DialogContent), typeof(object), typeof(DialogHost));

        /// <summary>
        /// Closes the dialog of the host it is raised in, as cancelled.
        /// </summary>
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        private static readonly List<DialogHost> LoadedInstances = new List<DialogHost>();

        private TaskCompletionSource<object> completion;
        private DialogClosingEventHandler closingHandler;

        public DialogHost()
        {
            Template = CreateTemplate();
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (_, _) => CloseDialog(true)));
            Loaded += (_, _) =>
            {
                if (!LoadedInstances.Contains(this))
                    LoadedInstances.Add(this);
            };
            Unloaded += (_, _) => LoadedInstances.Remove(this);
        }

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            private set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            private set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Shows the content over the only loaded host (the first one when there are several).
        /// </summary>
        public static Task<object> Show(object content, DialogClosingEventHandler closingEventHandler) =>
            Show(content, null, closingEventHandler);

        /// <summary>
        /// Completes when the dialog closes; the handler runs first.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier, DialogClosingEventHandler closingEventHandler)
        {
            var host = Find(dialogIdentifier);
            if (host.IsOpen)
                throw new InvalidOperationException("The DialogHost is already open.");
            host.completion = new TaskCompletionSource<object>();
            host.closingHandler = closingEventHandler;
            host.DialogContent = content;
            host.IsOpen = true;
            return host.completion.Task;
        }

        public static void Close(object dialogIdentifier) => Find(dialogIdentifier).CloseDialog(false);

        private static DialogHost Find(object dialogIdentifier)
        {
            var host = dialogIdentifier == null
                ? LoadedInstances.FirstOrDefault()
                : LoadedInstances.FirstOrDefault(item => Equals(item.Identifier, dialogIdentifier));
            return host ?? throw new InvalidOperationException($"No loaded DialogHost with identifier [{dialogIdentifier}].");
        }

        private void CloseDialog(bool isCancelled)
        {
            if (!IsOpen)
                return;
            var content = DialogContent;
            closingHandler?.Invoke(this, new DialogClosingEventArgs(isCancelled));
            IsOpen = false;
            DialogContent = null;
            closingHandler = null;
            completion.TrySetResult(content);
        }

        /// <summary>
        /// The host's content with a dimming overlay above it that holds the dialog content while open.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });

            var dialog = new FrameworkElementFactory(typeof(Border));
            dialog.SetValue(Border.BackgroundProperty, Brushes.White);
            dialog.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            dialog.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var dialogContent = new FrameworkElementFactory(typeof(ContentPresenter));
            dialogContent.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent))
            {
                RelativeSource = RelativeSource.TemplatedParent
            });

            dialog.AppendChild(dialogContent);
            overlay.AppendChild(dialog);
            root.AppendChild(overlay);
            return new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
        }
    }
}

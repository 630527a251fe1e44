using System.Threading.Tasks;
using System.Windows;
using QuaveRix.Controls.MessageBoxEx;
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace QuaveRix.Services.Impl;

/// <summary>
/// Shows messages through CustomMessageBox on the application's dispatcher.
/// </summary>
public class MessagePresenter : IMessagePresenterEx
{
    public Task<MessageResult> ShowAsync(string message, string caption = "",
        MessageButton button = MessageButton.Ok, MessageImage icon = MessageImage.None,
        MessageResult defaultResult = MessageResult.None, IDataContext context = null)
    {
        return ShowAsync(null, message, caption, button, icon, defaultResult, context);
    }

    /// <summary>
    /// The box is owned by the window that holds parentModel's view; without one, CustomMessageBox
    /// picks the active window.
    /// </summary>
    public Task<MessageResult> ShowAsync(IViewModel parentModel, string message, string caption = "",
        MessageButton button = MessageButton.Ok, MessageImage icon = MessageImage.None,
        MessageResult defaultResult = MessageResult.None, IDataContext context = null)
    {
        return Application.Current.Dispatcher.InvokeAsync(() =>
        {
            Window owner = null;
            if (parentModel != null && parentModel.Settings.Metadata.TryGetData(ViewModelConstants.View, out var view)
                && view is DependencyObject dependencyObject)
            {
                owner = Window.GetWindow(dependencyObject);
            }

            var result = owner == null
                ? CustomMessageBox.Show(message, caption, ToMessageBoxButton(button), ToMessageBoxImage(icon))
                : CustomMessageBox.Show(owner, message, caption, ToMessageBoxButton(button), ToMessageBoxImage(icon));
            return ToMessageResult(result, defaultResult);
        }).Task;
    }

    private static MessageBoxButton ToMessageBoxButton(MessageButton button)
    {
        return button == MessageButton.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
    }

    private static MessageBoxImage ToMessageBoxImage(MessageImage icon)
    {
        switch (icon)
        {
            case MessageImage.Error:
                return MessageBoxImage.Error;
            case MessageImage.Question:
                return MessageBoxImage.Question;
            default:
                return MessageBoxImage.None;
        }
    }

    /// <summary>
    /// A box closed without a button click gives defaultResult.
    /// </summary>
    private static MessageResult ToMessageResult(MessageBoxResult result, MessageResult defaultResult)
    {
        switch (result)
        {
            case MessageBoxResult.OK:
                return MessageResult.Ok;
            case MessageBoxResult.Yes:
                return MessageResult.Yes;
            case MessageBoxResult.No:
                return MessageResult.No;
            default:
                return defaultResult;
        }
    }
}

/*
 * Extends MugenMvvmToolkit's IMessagePresenter with a ShowAsync overload that also takes a parent
 * view model. By default the caption is empty, the buttons are Ok, there is no icon, and the
 * default result is MessageResult.None.
 */
using System.Threading.Tasks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace QuaveRix.Services
{
    public interface IMessagePresenterEx : IMessagePresenter
    {
        Task<MessageResult> ShowAsync(IViewModel parentModel, string message, string caption = "",
            MessageButton button = MessageButton.Ok, MessageImage icon = MessageImage.None,
            MessageResult defaultResult = MessageResult.None, IDataContext context = null);
    }
}

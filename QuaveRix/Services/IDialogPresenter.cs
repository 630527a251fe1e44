/*
 * Contract for showing view models as dialogs through MugenMvvmToolkit, awaiting either a nullable
 * bool or a typed result from IHasResultViewModel. It can also close a dialog and show plain
 * messages, and useRootDialog defaults to true.
 */
using System.Threading.Tasks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;

namespace QuaveRix.Services
{
    public interface IDialogPresenter
    {
        Task<bool?> ShowAsync(IViewModel viewModel, IDataContext context = null, bool useRootDialog = true);
        Task<T> ShowAsync<T>(IHasResultViewModel<T> viewModel, IDataContext context = null, bool useRootDialog = true);
        Task CloseAsync(IViewModel viewModel);
        Task ShowMessageAsync(string title, string message, bool useRootDialog = true);
    }
}

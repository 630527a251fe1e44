// Stand-in for the MugenMvvmToolkit package: the extension methods the launcher calls.
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Callbacks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace MugenMvvmToolkit
{
    public static class ToolkitExtensions
    {
        public static T GetViewModel<T>(this IViewModelProvider viewModelProvider, params DataConstantValue[] parameters) where T : IViewModel
        {
            return (T)viewModelProvider.GetViewModel(typeof(T), new DataContext(parameters));
        }

        /// <summary>
        /// Shows the view model through the IViewModelPresenter; completes when it is closed.
        /// </summary>
        public static IAsyncOperation ShowAsync(this IViewModel viewModel, params DataConstantValue[] parameters)
        {
            var context = new DataContext(parameters);
            context.AddOrUpdate(NavigationConstants.ViewModel, viewModel);
            return ToolkitServiceProvider.Get<IViewModelPresenter>().ShowAsync(context);
        }

        /// <summary>
        /// Completes with the view model's Result once it is closed.
        /// </summary>
        public static IAsyncOperation<T> ShowAsync<T>(this IHasResultViewModel<T> viewModel, params DataConstantValue[] parameters)
        {
            var operation = ShowAsync((IViewModel)viewModel, parameters);
            return new AsyncOperation<T>(operation.Task.ContinueWith(task =>
            {
                task.GetAwaiter().GetResult();
                return viewModel.Result;
            }, TaskContinuationOptions.ExecuteSynchronously));
        }

        /// <summary>
        /// Closes whatever shows the view model; does nothing when nothing shows it.
        /// </summary>
        public static Task CloseAsync(this IViewModel viewModel)
        {
            if (viewModel.Settings.Metadata.TryGetData(ViewModelConstants.CloseHandler, out var close))
                close();
            return Task.CompletedTask;
        }

        public static void ContinueWith(this IAsyncOperation operation, Action<IOperationResult> continuation)
        {
            operation.Task.ContinueWith(task => continuation((IOperationResult)operation), TaskContinuationOptions.ExecuteSynchronously);
        }

        public static IDataContext ToNonReadOnly(this IDataContext context)
        {
            return context ?? new DataContext();
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

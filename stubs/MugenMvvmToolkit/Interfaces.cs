// Stand-in for the MugenMvvmToolkit package: the interfaces the launcher names.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MugenMvvmToolkit.Infrastructure.Validation;
using MugenMvvmToolkit.Interfaces.Callbacks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace MugenMvvmToolkit.Interfaces
{
    public interface IViewModelProvider
    {
        /// <summary>
        /// Creates the view model through the IoC container and initializes it with the context.
        /// </summary>
        IViewModel GetViewModel(Type viewModelType, IDataContext context);
    }

    public interface IViewManager
    {
        Task<object> GetViewAsync(IViewModel viewModel, IDataContext context);
        Task InitializeViewAsync(IViewModel viewModel, object view, IDataContext context);
    }

    public interface IValidatorProvider
    {
        /// <summary>
        /// Registers a ValidatorBase&lt;T&gt; type; it validates every view model that is a T.
        /// </summary>
        void Register<TValidator>() where TValidator : ValidatorBase;
        IList<ValidatorBase> GetValidators(object instance, ValidatorContext context);
    }
}

namespace MugenMvvmToolkit.Interfaces.Models
{
    public interface IDataContext
    {
        bool TryGetData<T>(DataConstant<T> dataConstant, out T data);
        void AddOrUpdate<T>(DataConstant<T> dataConstant, T value);
        bool Remove(DataConstant dataConstant);
        bool Contains(DataConstant dataConstant);
    }

    public interface IHasDisplayName
    {
        string DisplayName { get; }
    }
}

namespace MugenMvvmToolkit.Interfaces.ViewModels
{
    public interface IViewModel : IDisposable, INotifyPropertyChanged
    {
        ViewModelSettings Settings { get; }

        /// <summary>
        /// Runs OnInitializing(context) and OnInitialized() the first time only.
        /// </summary>
        void InitializeViewModel(IDataContext context);
    }

    public interface IHasResultViewModel<T> : IViewModel
    {
        T Result { get; }
    }

    public interface IMultiViewModel : IViewModel
    {
        /// <summary>
        /// Adds and selects the view model when it is an item type; null otherwise. The operation
        /// completes when the item leaves the items.
        /// </summary>
        IAsyncOperation TryShow(IViewModel viewModel);
    }
}

namespace MugenMvvmToolkit.Interfaces.Presenters
{
    public interface IViewModelPresenter
    {
        ICollection<IDynamicViewModelPresenter> DynamicPresenters { get; }

        /// <summary>
        /// Asks the dynamic presenters, highest Priority first, to show NavigationConstants.ViewModel.
        /// </summary>
        IAsyncOperation ShowAsync(IDataContext context);
    }

    public interface IDynamicViewModelPresenter
    {
        int Priority { get; }

        /// <summary>
        /// Null when this presenter does not show the view model.
        /// </summary>
        IAsyncOperation TryShowAsync(IDataContext context, IViewModelPresenter parentPresenter);
    }

    public interface IMessagePresenter
    {
        Task<MessageResult> ShowAsync(string messageBoxText, string caption = "",
            MessageButton button = MessageButton.Ok, MessageImage icon = MessageImage.None,
            MessageResult defaultResult = MessageResult.None, IDataContext context = null);
    }
}

namespace MugenMvvmToolkit.Interfaces.Callbacks
{
    public interface IOperationResult
    {
        object Result { get; }
    }

    /// <summary>
    /// An awaitable operation; a show operation completes when the view model is closed.
    /// </summary>
    public interface IAsyncOperation
    {
        Task Task { get; }
        TaskAwaiter GetAwaiter();
    }

    public interface IAsyncOperation<T> : IAsyncOperation
    {
        new Task<T> Task { get; }
        new TaskAwaiter<T> GetAwaiter();
    }
}

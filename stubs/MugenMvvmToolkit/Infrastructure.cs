// Stand-in for the MugenMvvmToolkit package: the view model provider and the presenters.
using System.Collections.ObjectModel;
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Callbacks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace MugenMvvmToolkit.Infrastructure
{
    public class ViewModelProvider : IViewModelProvider
    {
        private readonly IocContainer container;

        public ViewModelProvider(IocContainer container)
        {
            this.container = container;
        }

        public IViewModel GetViewModel(Type viewModelType, IDataContext context)
        {
            var viewModel = (IViewModel)container.Get(viewModelType);
            viewModel.InitializeViewModel(context ?? new DataContext());
            return viewModel;
        }
    }
}

namespace MugenMvvmToolkit.Infrastructure.Presenters
{
    public class ViewModelPresenter : IViewModelPresenter
    {
        public ICollection<IDynamicViewModelPresenter> DynamicPresenters { get; } = new List<IDynamicViewModelPresenter>();

        public IAsyncOperation ShowAsync(IDataContext context)
        {
            // A snapshot, since a presenter may remove itself while showing.
            foreach (var presenter in DynamicPresenters.OrderByDescending(p => p.Priority).ToArray())
            {
                var operation = presenter.TryShowAsync(context, this);
                if (operation != null)
                    return operation;
            }

            context.TryGetData(NavigationConstants.ViewModel, out var viewModel);
            throw new InvalidOperationException($"No presenter shows {viewModel}.");
        }
    }

    /// <summary>
    /// Shows view models inside a multi view model: by default those that it created itself.
    /// </summary>
    public class DynamicMultiViewModelPresenter : IDynamicViewModelPresenter
    {
        private readonly IMultiViewModel multiViewModel;
        private readonly Func<IViewModel, IDataContext, IViewModelPresenter, bool> canShowViewModel;

        public DynamicMultiViewModelPresenter(IMultiViewModel multiViewModel,
            Func<IViewModel, IDataContext, IViewModelPresenter, bool> canShowViewModel = null)
        {
            this.multiViewModel = multiViewModel;
            this.canShowViewModel = canShowViewModel;
        }

        public int Priority => 1;

        public IAsyncOperation TryShowAsync(IDataContext context, IViewModelPresenter parentPresenter)
        {
            context.TryGetData(NavigationConstants.ViewModel, out var viewModel);
            var canShow = canShowViewModel?.Invoke(viewModel, context, parentPresenter)
                          ?? (viewModel.Settings.Metadata.TryGetData(ViewModelConstants.ParentViewModel, out var parent) && parent == multiViewModel);
            return canShow ? multiViewModel.TryShow(viewModel) : null;
        }
    }
}

namespace MugenMvvmToolkit.Collections
{
    public class SynchronizedNotifiableCollection<T> : ObservableCollection<T>
    {
    }
}

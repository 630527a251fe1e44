// Stand-in for the MugenMvvmToolkit.WPF package: the view manager and the window presenters.
using System.Windows;
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Callbacks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;

namespace MugenMvvmToolkit.WPF.Infrastructure
{
    /// <summary>
    /// The view of XViewModel is XView, else XWindow, in the same namespace and assembly.
    /// </summary>
    public class ViewManager : IViewManager
    {
        public Task<object> GetViewAsync(IViewModel viewModel, IDataContext context)
        {
            var type = viewModel.GetType();
            var name = type.FullName;
            if (name.EndsWith("ViewModel"))
                name = name.Substring(0, name.Length - "ViewModel".Length);
            var viewType = type.Assembly.GetType(name + "View")
                           ?? type.Assembly.GetType(name + "Window")
                           ?? throw new InvalidOperationException($"No view found for {type}.");
            return Task.FromResult(Activator.CreateInstance(viewType));
        }

        public Task InitializeViewAsync(IViewModel viewModel, object view, IDataContext context)
        {
            if (view is FrameworkElement element)
                element.DataContext = viewModel;
            viewModel.Settings.Metadata.AddOrUpdate(ViewModelConstants.View, view);
            return Task.CompletedTask;
        }
    }
}

namespace MugenMvvmToolkit.WPF.Infrastructure.Presenters
{
    /// <summary>
    /// Shows a view model's view in a window (the view itself when it is one), modal when
    /// NavigationConstants.IsDialog is true; completes when the window closes.
    /// </summary>
    public class WindowViewModelPresenter : IDynamicViewModelPresenter
    {
        private readonly IViewManager viewManager;

        public WindowViewModelPresenter(IViewManager viewManager)
        {
            this.viewManager = viewManager;
        }

        public int Priority => 0;

        public IAsyncOperation TryShowAsync(IDataContext context, IViewModelPresenter parentPresenter)
        {
            context.TryGetData(NavigationConstants.ViewModel, out var viewModel);
            // Waited for here, so a missing view fails the show at once.
            var view = viewManager.GetViewAsync(viewModel, context).GetAwaiter().GetResult();
            viewManager.InitializeViewAsync(viewModel, view, context).GetAwaiter().GetResult();
            var window = view as Window ?? new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            if (viewModel is IHasDisplayName hasDisplayName)
                window.Title = hasDisplayName.DisplayName;

            var operation = new ShowOperation(viewModel, () => window.Dispatcher.Invoke(window.Close));
            window.Closed += (sender, args) => operation.SetClosed();
            if (context.TryGetData(NavigationConstants.IsDialog, out var isDialog) && isDialog)
            {
                window.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                window.ShowDialog();
            }
            else
                window.Show();
            return operation;
        }
    }

    /// <summary>
    /// Shows the first view model through the other presenters, then leaves them; the application
    /// shuts down when that one closes if ShutdownOnMainViewModelClose.
    /// </summary>
    public class WpfRootDynamicViewModelPresenter : IDynamicViewModelPresenter
    {
        public int Priority => int.MaxValue;

        public bool ShutdownOnMainViewModelClose { get; set; } = true;

        public virtual IAsyncOperation TryShowAsync(IDataContext context, IViewModelPresenter parentPresenter)
        {
            parentPresenter.DynamicPresenters.Remove(this);
            var operation = parentPresenter.ShowAsync(context);
            if (ShutdownOnMainViewModelClose)
                operation.ContinueWith(result =>
                {
                    var application = Application.Current;
                    application?.Dispatcher.BeginInvoke(new Action(application.Shutdown));
                });
            return operation;
        }
    }
}

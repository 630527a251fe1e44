/*
 * Shows a view model as the application's root window by passing a copy of the navigation context,
 * tagged with IsRootWindow, to the parent presenter. When ShutdownOnMainViewModelClose is set, the
 * application shuts down once that show operation completes.
 */
using MugenMvvmToolkit;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.WPF.Infrastructure.Presenters;

namespace QuaveRix.Services;

public class CatsWpfRootDynamicViewModelPresenter:WpfRootDynamicViewModelPresenter
{
    /// <summary>
    /// The presenter sets this key to true in the context it hands on, marking the request as the
    /// root-window one.
    /// </summary>
    public static DataConstant<bool> IsRootWindow = DataConstant.Create<bool>(typeof(CatsWpfRootDynamicViewModelPresenter), nameof(IsRootWindow));

    public override MugenMvvmToolkit.Interfaces.Callbacks.IAsyncOperation TryShowAsync(
        IDataContext context, IViewModelPresenter parentPresenter)
    {
        DataContext rootContext = new DataContext(context);
        rootContext.AddOrUpdate(IsRootWindow, true);
        // Without this removal, the parent's ShowAsync below could route the request back into
        // this presenter.
        parentPresenter.DynamicPresenters.Remove(this);
        
        var operation = parentPresenter.ShowAsync(rootContext);
        if (ShutdownOnMainViewModelClose)
            ToolkitExtensions.ContinueWith(operation, (MugenMvvmToolkit.Interfaces.Callbacks.IOperationResult result) =>
            {
                System.Windows.Application application = System.Windows.Application.Current;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke(new System.Action(application.Shutdown));
                }
            });
        
        return operation;
    }
}

/*
 * Shows view models as MaterialDesign DialogHost dialogs. Each show first gets and initializes a
 * view through the view manager, with the view model placed in the data context. It then awaits
 * DialogHost.Show, on the root host "rootDH" or on a host chosen without an identifier. The result
 * is captured in the closing handler. Closing always targets the root host, and ShowMessageAsync
 * wraps a title and message in a MessageDialogViewModel.
 */
using QuaveRix.Views.MessageDialog;
using MaterialDesignThemes.Wpf;
using MugenMvvmToolkit;
using MugenMvvmToolkit.DataConstants;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.ViewModels;
using System;
using System.Threading.Tasks;

namespace QuaveRix.Services.Impl;

public class MaterialDesignDialogPresenter : IDialogPresenter
{
    public const string RootDialogHostIdentifier = "rootDH";
    private readonly IViewManager viewManager;
    private readonly IViewModelProvider viewModelProvider;

    public MaterialDesignDialogPresenter(IViewManager viewManager, IViewModelProvider viewModelProvider)
    {
        this.viewManager = viewManager;
        this.viewModelProvider = viewModelProvider;
    }

    /// <summary>
    /// The closing handler sets the result to true when the close is not cancelled and false when
    /// it is; it stays null if the handler never runs.
    /// </summary>
    public async Task<bool?> ShowAsync(IViewModel viewModel, IDataContext context = null, bool useRootDialog = true)
    {
        var view = await InitializeView(viewModel, context);
        bool? result = null;
        await ShowInternalAsync(view, (_, args) => { result = !args.IsCancelled; }, useRootDialog);
        return result;
    }

    /// <summary>
    /// Result is read when the dialog closes, so the view model must have set it by then, or
    /// default(T) is returned.
    /// </summary>
    public async Task<T> ShowAsync<T>(IHasResultViewModel<T> viewModel, IDataContext context = null, bool useRootDialog = true)
    {
        var view = await InitializeView(viewModel, context);
        var result = default(T);
        await ShowInternalAsync(view, (_, args) => { result = viewModel.Result; }, useRootDialog);
        return result;
    }

    /// <summary>
    /// With useRootDialog false, no identifier is passed and the library chooses the host.
    /// </summary>
    private static Task ShowInternalAsync(object view, DialogClosingEventHandler closingHandler, bool useRootDialog)
    {
        if (useRootDialog)
            return DialogHost.Show(view, RootDialogHostIdentifier, closingHandler);
        return DialogHost.Show(view, closingHandler);
    }

    private async Task<object> InitializeView(IViewModel viewModel, IDataContext? context)
    {
        // The context is made writable first so that the view model can be stored in it for view
        // lookup.
        context = context.ToNonReadOnly();
        context.AddOrUpdate(MugenMvvmToolkit.DataConstants.NavigationConstants.ViewModel, viewModel);

        var view = await viewManager.GetViewAsync(viewModel, context);
        // The view must exist before it can be initialized against the view model, hence the two
        // awaits in this order.
        await viewManager.InitializeViewAsync(viewModel, view, context);
        return view;
    }

    /// <summary>
    /// The passed view model is not consulted: whatever dialog is open on the root host is closed,
    /// and the task completes at once.
    /// </summary>
    public Task CloseAsync(IViewModel viewModel)
    {
        DialogHost.Close(RootDialogHostIdentifier);
        return Task.CompletedTask;
    }

    public async Task ShowMessageAsync(string title, string message, bool useRootDialog = true)
    {
        using var vm = viewModelProvider.GetViewModel<MessageDialogViewModel>();
        vm.Title = title;
        vm.Message = message;
        // Awaited, so the view model is disposed only after the dialog closes.
        await ShowAsync(vm, useRootDialog: useRootDialog);
    }
}

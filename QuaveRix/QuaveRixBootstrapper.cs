using System.Resources;
using System.Windows;
using QuaveRix.Services;
using QuaveRix.Services.Impl;
using QuaveRix.Views.Login;
using QuaveRix.Views.Registration;
using QuaveRix.Views.ResetPassword;
using Easy.Logger;
using Easy.Logger.Interfaces;
using MugenMvvmToolkit;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.WPF.Infrastructure;
using MugenMvvmToolkit.WPF.Infrastructure.Presenters;

namespace QuaveRix;

/// <summary>
/// Binds the launcher's services into the toolkit's container and shows screens as windows.
/// </summary>
public class QuaveRixBootstrapper
{
    public QuaveRixBootstrapper(App application)
    {
        // Screens replace each other (the new one opens before the old one closes), so the
        // application ends with its last window rather than with the first screen.
        application.ShutdownMode = ShutdownMode.OnLastWindowClose;
    }

    public bool IsInitialized { get; private set; }

    public void Initialize()
    {
        if (IsInitialized)
            return;
        IsInitialized = true;

        var container = ToolkitServiceProvider.IocContainer;
        container.Bind<ILogService, Log4NetLogService>(DependencyLifecycle.SingleInstance);
        container.Bind<IApplicationStartService, ApplicationStartService>(DependencyLifecycle.TransientInstance);
        container.Bind<IAuthenticationService, AuthenticationService>(DependencyLifecycle.SingleInstance);
        container.Bind<IDistributionService, DistributionService>(DependencyLifecycle.SingleInstance);
        container.Bind<IDownloadService, DefaultDownloadService>(DependencyLifecycle.SingleInstance);
        container.Bind<IStoreService, JsonSettingService>(DependencyLifecycle.SingleInstance);
        container.Bind<IRegistryService, RegistryService>(DependencyLifecycle.TransientInstance);
        container.Bind<IUpdateChecker, UpdateChecker>(DependencyLifecycle.TransientInstance);
        container.Bind<IViewManager, ViewManager>(DependencyLifecycle.SingleInstance);
        container.Bind<IDialogPresenter, MaterialDesignDialogPresenter>(DependencyLifecycle.SingleInstance);
        container.Bind<IMessagePresenterEx, MessagePresenter>(DependencyLifecycle.SingleInstance);
        container.Bind<IMessagePresenter, MessagePresenter>(DependencyLifecycle.SingleInstance);

        var localizationManager = new LocalizationManager();
        localizationManager.AddResources(new ResourceManager("QuaveRix.Resources.i18n", typeof(QuaveRixBootstrapper).Assembly));
        container.BindToConstant<ILocalizationManager>(localizationManager);

        var validatorProvider = container.Get<IValidatorProvider>();
        validatorProvider.Register<LoginValidator>();
        validatorProvider.Register<RegistrationValidator>();
        validatorProvider.Register<RequestMailValidator>();
        validatorProvider.Register<SetNewPasswordValidator>();

        // The root presenter takes the first screen only; later ones go to the window presenter.
        var presenter = container.Get<IViewModelPresenter>();
        presenter.DynamicPresenters.Add(container.Get<WindowViewModelPresenter>());
        presenter.DynamicPresenters.Add(new CatsWpfRootDynamicViewModelPresenter { ShutdownOnMainViewModelClose = false });
    }

    /// <summary>
    /// Shows a T, initialized with the context, as a window.
    /// </summary>
    public void Start<T>(IDataContext? context) where T : IViewModel
    {
        ToolkitServiceProvider.Get<IViewModelProvider>().GetViewModel(typeof(T), context).ShowAsync();
    }
}

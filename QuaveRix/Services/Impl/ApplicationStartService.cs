/*
 * Runs application startup. It records the install location, then checks for a newer launcher and
 * hands off to an external updater when one is downloaded. It then opens the main window if a
 * stored auth token is still valid, or the login window otherwise. Each Start* method replaces the
 * root view model through the bootstrapper, which the constructor initializes if needed.
 * Exceptions from the update check are shown and logged but do not stop startup.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using QuaveRix.Extensions;
using QuaveRix.Models;
using QuaveRix.Views.FeMain;
using QuaveRix.Views.Login;
using QuaveRix.Views.Registration;
using QuaveRix.Views.UpdateDownload;
using Easy.Logger.Interfaces;
using MugenMvvmToolkit;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Services.Impl;

public class ApplicationStartService:IApplicationStartService
{
    private readonly IUpdateChecker updateChecker;
    private readonly IViewModelProvider viewModelProvider;
    private readonly IStoreService storeService;
    private readonly IAuthenticationService authenticationService;
    private readonly IMessagePresenterEx messagePresenter;
    private readonly ILocalizationManager localizationManager;
    private readonly IRegistryService registryService;
    private readonly QuaveRixBootstrapper currentBootstrapper;
    private readonly IEasyLogger logger;

    public ApplicationStartService(
        QuaveRixBootstrapper currentBootstrapper,
        IUpdateChecker updateChecker, 
        IViewModelProvider viewModelProvider, 
        IStoreService storeService, 
        IAuthenticationService authenticationService, 
        IMessagePresenterEx messagePresenter,
        ILocalizationManager localizationManager, 
        IRegistryService registryService,
        ILogService logService)
    {
        logger = logService.GetLogger<ApplicationStartService>();
        this.updateChecker = updateChecker;
        this.viewModelProvider = viewModelProvider;
        this.storeService = storeService;
        this.authenticationService = authenticationService;
        this.messagePresenter = messagePresenter;
        this.localizationManager = localizationManager;
        this.registryService = registryService;
        // Initializing here means later StartAsMainWindow calls get an initialized bootstrapper;
        // one that is already initialized is not initialized again.
        if (!currentBootstrapper.IsInitialized)
        {
            currentBootstrapper.Initialize();
        }

        this.currentBootstrapper = currentBootstrapper;
    }

    void StartAsMainWindow<T>(IDataContext? context = null) where T:IViewModel
    {
        currentBootstrapper.Start<T>(context);
    }

    public async Task CheckForUpdates()
    {
        SkuInfo? skuInfo = await updateChecker.GetLatestVersionInfo();
        // An update is offered only when info comes back, its Version string parses, and it is
        // strictly greater than the running assembly's version. For example, 1.2.0 against a
        // running 1.1.5 shows the dialog, while equal versions, a null result or an unparseable
        // string fall through and startup continues.
        if (skuInfo != null && Version.TryParse(skuInfo.Version, out var ver) && ver > Assembly.GetExecutingAssembly().GetName().Version)
        {
            // The dialog's result pairs a success flag with the path of the downloaded launcher;
            // the view model is disposed when this block ends.
            using var updateDownloadViewModel = viewModelProvider.GetViewModel<UpdateDownloadViewModel>(UpdateDownloadViewModel.SkuInfoData.ToValue(skuInfo));
            (bool success, string newLauncherPath) = await updateDownloadViewModel
                .ShowAsync(MugenMvvmToolkit.DataConstants.NavigationConstants.IsDialog.ToValue(true));
            if (success)
            {
                // The -s argument is the downloaded launcher and -d is the base directory with its
                // trailing backslash trimmed. Without the trim, a backslash would sit right before
                // the closing quote, where Windows argument parsing reads it as an escaped quote.
                string arguments = $"-s \"{newLauncherPath}\" -d \"{AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\')}\"";
                ProcessStartInfo psi = new ProcessStartInfo("updater.exe", arguments);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process.Start(psi);
                // The launcher exits right after starting the updater, without waiting for it, so
                // nothing after CheckForUpdates in Start runs.
                Environment.Exit(0);
            }
            else
            {
                await messagePresenter.ShowAsync(
                    localizationManager.GetString("FailedToDownloadUpdate"), 
                    localizationManager.GetString("Error"), 
                    MessageButton.Ok, MessageImage.Error);
                // Exit code 1 marks the failed download. Exits at once, like the success branch, so
                // the rest of Start never runs.
                Environment.Exit(1);
            }
        }
    }
    
    /// <summary>
    /// Login fields are prefilled only when both values are given; if either is null, the login
    /// window opens with no context.
    /// </summary>
    public Task StartLogin(string? username = null, string? password = null)
    {
        IDataContext? context = null;
        if (username is not null && password is not null)
        {
            context = new DataContext();
            context.AddOrUpdate(LoginViewModel.LoginEmail, username);
            context.AddOrUpdate(LoginViewModel.LoginPassword, password);
        }
        StartAsMainWindow<LoginViewModel>(context);
        return Task.CompletedTask;
    }

    public Task StartRegistration()
    {
        StartAsMainWindow<RegistrationViewModel>();
        return Task.CompletedTask;
    }

    public Task StartMain()
    {
        StartAsMainWindow<FeMainViewModel>();
        return Task.CompletedTask;
    }

    public async Task Start()
    {
        // This is done before the update check, so the location is stored even when that check
        // ends the process.
        registryService.SetInstallLocation("Launcher", AppDomain.CurrentDomain.BaseDirectory);
        try
        {
            await CheckForUpdates();
        }
        catch (Exception e)
        {
            // Errors here are reported through a plain MessageBox and the log, then startup goes
            // on to the token check.
            MessageBox.Show(localizationManager.GetString("FailedToCheckForUpdatesLauncher"),
                localizationManager.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
            logger.Error("Couldn't check for updates", e);
        }

        // A blank stored token, or a validation that returns a blank token, falls through to the
        // login window. A non-blank returned token replaces the stored one before the main window
        // opens.
        var token = storeService.GetValue(StoreKeys.AuthToken, true);
        if (!string.IsNullOrWhiteSpace(token))
        {
            string? newToken = await authenticationService.ValidateToken(token);
            if (!string.IsNullOrWhiteSpace(newToken))
            {
                storeService.SetValue(StoreKeys.AuthToken, newToken, true);
                await StartMain();
                return;
            }
        }

        await StartLogin();
    }
}

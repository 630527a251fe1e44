/*
 * Drives the launcher screen for the "fe" product. It decides whether the product is missing,
 * outdated or ready by comparing the remote sku info with the sku info stored in the install
 * folder, and exposes commands to install, update, cancel, play, open links and log out. Install
 * and Update each create a CancellationTokenSource in downloadCts and pass this view model to the
 * download service, which reports progress through the status, byte and speed properties. Both
 * then save the sku info and call UpdateState, and their finally blocks dispose the token source
 * and reset the counters. OnInitialized runs UpdateState first and, when autostart is set and the
 * state is Ready, plays and closes.
 */
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;
using System.Windows.Input;
using System.Reflection;
using QuaveRix.Views.FolderSelect;
using Easy.Logger.Interfaces;
using QuaveRix.Services;
using QuaveRix.Extensions;
using QuaveRix.Models;
using MugenMvvmToolkit;
using MugenMvvmToolkit.DataConstants;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace QuaveRix.Views.FeMain
{
    /// <summary>
    /// Implements the three progress interfaces itself so DownloadItems can pass `this` to the
    /// download service, which then writes status, byte counts and speed straight into bindable
    /// properties.
    /// </summary>
    public class FeMainViewModel : CloseableViewModel, IDownloadStatusAware, IDownloadedBytesAware, IDownloadSpeedAware
    {
        private readonly IDistributionService distributionService;
        private readonly IMessagePresenterEx messagePresenter;
        private readonly IRegistryService registryService;
        private readonly ILocalizationManager localizationManager;
        private readonly IDownloadService downloadService;
        private readonly IAuthenticationService authenticationService;
        private readonly IApplicationStartService applicationStartService;
        /// <summary>
        /// Used both as the number of passes of the install loop and as the retry count given to
        /// the download service; with the value 1, Install makes a single attempt.
        /// </summary>
        private const int MaximumRetries = 1;
        private string? currentVersion;
        private SkuState state;
        private bool isDownloading;
        /// <summary>
        /// Non-null only while Install or Update is running; CancelDownload cancels it, and the
        /// finally blocks of both methods dispose it and set it back to null.
        /// </summary>
        private CancellationTokenSource? downloadCts;
        private long bytesDownloaded;
        private long downloadSpeedInBytesPerSecond;
        private long totalSize;
        private readonly IEasyLogger logger;

        public IStoreService StoreService { get; }

        public FeMainViewModel(
            IDistributionService distributionService,
            IMessagePresenterEx messagePresenter,
            IRegistryService registryService,
            ILocalizationManager localizationManager,
            IDownloadService downloadService,
            IAuthenticationService authenticationService,
            ILogService logService,
            IApplicationStartService applicationStartService,
            IStoreService storeService
        )
        {
            this.StoreService = storeService;
            this.logger = logService.GetLogger<FeMainViewModel>();
            this.distributionService = distributionService;
            this.messagePresenter = messagePresenter;
            this.registryService = registryService;
            this.localizationManager = localizationManager;
            this.downloadService = downloadService;
            this.authenticationService = authenticationService;
            this.applicationStartService = applicationStartService;

            // Each command wraps a private method; OpenUrlCommand can execute only when its
            // argument is a non-blank string.
            InstallCommand = new AsyncRelayCommand(Install);
            UpdateCommand = new AsyncRelayCommand(Update);
            CancelDownloadCommand = new AsyncRelayCommand(CancelDownload);
            PlayCommand = new AsyncRelayCommand(Play);
            OpenUrlCommand = new RelayCommand<string>(OpenUrl, o => !string.IsNullOrWhiteSpace(o));
            LogoutCommand = new AsyncRelayCommand(Logout);

            // This is the launcher assembly's own version, separate from CurrentVersion, which
            // comes from the installed sku info; it is null when the assembly name carries no
            // version.
            Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
        }

        private async Task Logout()
        {
            var result = await messagePresenter.ShowAsync(
                localizationManager.GetString("AreYouSureToLogout"),
                localizationManager.GetString("Logout"),
                MessageButton.YesNo
            );
            // Only on Yes: the service logout runs first, then the stored token is removed, then
            // applicationStartService.Start is awaited before this view model closes itself. Any
            // other answer changes nothing.
            if (result == MessageResult.Yes)
            {
                await authenticationService.Logout();
                StoreService.RemoveKey(StoreKeys.AuthToken);
                await applicationStartService.Start();
                await this.CloseAsync();
            }
        }

        private void OpenUrl(string? url)
        {
            // UseShellExecute passes the string to the shell, so a URL opens in its default
            // handler instead of being started as an executable.
            Process.Start(
                new ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
        }

        private async Task Play()
        {
            // The install location is read from the registry service under the literal "fe" key; a
            // blank result shows an error and the game is never started.
            var installLocation = await registryService.GetInstallLocation("fe");
            if (string.IsNullOrWhiteSpace(installLocation))
            {
                await messagePresenter.ShowAsync(
                    localizationManager.GetString("FailedToGetInstallLocation"),
                    localizationManager.GetString("Error"),
                    MessageButton.Ok,
                    MessageImage.Error);
                return;
            }

            try
            {
                // The executable path is fixed relative to the install folder: C:\Games\FE gives
                // C:\Games\FE\bin\FrontEdge.exe. Any exception from starting it, such as a missing
                // file, ends up in the catch below.
                var binFilePath = Path.Combine(installLocation, "bin", "FrontEdge.exe");
                StartGame(binFilePath);

                // The launcher window is minimized after the game starts, but only when the
                // view-model metadata holds a bound view that is a DependencyObject; otherwise the
                // window stays as it is.
                if (Settings.Metadata.TryGetData(ViewModelConstants.View, out var view)
                    && view is DependencyObject depObj)
                {
                    SystemCommands.MinimizeWindow(Window.GetWindow(depObj));
                }
            }
            catch (Exception)
            {
                await messagePresenter.ShowAsync(
                    localizationManager.GetString("FailedToRunGame"),
                    localizationManager.GetString("Error"),
                    MessageButton.Ok,
                    MessageImage.Error);
            }
        }

        private void StartGame(string binFilePath)
        {
            // The command line is -token="<current auth token>", a space, then
            // QuaveRixApp.ClientArgs or nothing if that is null; token abc with ClientArgs -x
            // gives -token="abc" -x.
            Process.Start(
                new ProcessStartInfo(binFilePath, $"-token=\"{authenticationService.AuthToken}\" " + (QuaveRixApp.ClientArgs ?? string.Empty))
                {
                    UseShellExecute = true,
                    CreateNoWindow = true,
                });
        }

        private async Task CancelDownload()
        {
            // Only requests cancellation; the running Install or Update notices it through its
            // token, and its own catch and finally do the cleanup. When no download runs,
            // downloadCts is null and Yes has no effect.
            var result = await messagePresenter.ShowAsync(
                localizationManager.GetString("AreYouSureToCancelDownload"),
                "QuaveRix",
                MessageButton.YesNo,
                MessageImage.Question
            );
            if (result == MessageResult.Yes)
            {
                downloadCts?.Cancel();
            }
        }

        private async Task Update()
        {
            // The token source is created before any await, so a cancel request that arrives
            // during the sku lookups is still caught by the checks below.
            this.downloadCts = new CancellationTokenSource();
            var cancelToken = this.downloadCts.Token;

            // A missing sku info or install throws inside the try, so it gets the error message.
            try
            {
                var sku = await distributionService.GetSkuInfo("fe") ?? throw new Exception("Failed to get sku info");
                var installLocation = await registryService.GetInstallLocation(sku.Id) ?? throw new Exception("Failed to get install location");
                var currentSkuInfo = await distributionService.GetLocalSkuInfo(installLocation) ?? throw new Exception("Failed to update");

                // Local items whose Path is absent from the new sku are deleted: local {a, b} and
                // remote {a, c} delete b.
                var itemsToDelete = currentSkuInfo.Items.Where(l => sku.Items.All(r => r.Path != l.Path)).ToArray();
                // An item is fetched when no local item has its path (the null hash then differs)
                // or when its XxHash differs: local a:h1 against remote a:h2 and c:h3 fetches both
                // a and c.
                var itemsToDownload = sku.Items
                    .Where(r => currentSkuInfo.Items
                            .FirstOrDefault(l => l.Path == r.Path)?.XxHash != r.XxHash)
                    .ToArray();
                CurrentStatus = IDownloadStatusAware.Status.InQueue;
                IsDownloading = true;
                // Cancellation is checked before deleting and before each file, so a cancel stops
                // between files, and files already deleted stay deleted.
                cancelToken.ThrowIfCancellationRequested();
                foreach (var skuItem in itemsToDelete)
                {
                    cancelToken.ThrowIfCancellationRequested();
                    var filePath = Path.Combine(installLocation, skuItem.Path);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }

                // Only the changed items count toward the total, so a 10 MB and a 20 MB item show
                // as 0 of 30 MB at the start.
                TotalSize = itemsToDownload.Sum(item => item.Size);

                cancelToken.ThrowIfCancellationRequested();
                var success = await DownloadItems(itemsToDownload, installLocation);
                // DownloadItems has already shown the error, so returning here skips saving the
                // sku info; the local info keeps the old version, and the state stays NeedUpdate.
                if (!success)
                {
                    return;
                }
                // The new sku info is saved locally before UpdateState so the version comparison
                // there sees the update and yields Ready.
                await distributionService.SetLocalSkuInfo(sku.Id, installLocation, sku);
                await UpdateState();
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                await messagePresenter.ShowAsync(
                    localizationManager.GetString("DownloadError"),
                    localizationManager.GetString("Error"),
                    MessageButton.Ok
                );
            }
            finally
            {
                // Runs after success, cancellation and errors alike, so the download UI is cleared
                // on every path; a cancellation caught above ends silently here with no message.
                downloadCts.Dispose();
                downloadCts = null;
                IsDownloading = false;
                DownloadSpeedInBytesPerSecond = 0;
                TotalSize = 0;
            }
        }

        private async Task Install()
        {
            // Unlike Update, a missing sku info is handled here without an exception: it is logged
            // and shown, and nothing is downloaded.
            var sku = await distributionService.GetSkuInfo("fe");

            if (sku is null)
            {
                logger.Error("Failed to get sku info: [fe]");
                await messagePresenter.ShowAsync(
                    localizationManager.GetString("FailedToGetSkuInfo"),
                    localizationManager.GetString("Error"),
                    MessageButton.Ok,
                    MessageImage.Error
                );
            }
            else
            {
                var folderSelectionVm = GetViewModel<FolderSelectViewModel>();
                try
                {
                    // The folder picker is shown as a dialog; a blank or dismissed choice returns
                    // early, and the finally block still resets the download state.
                    var installLocation = await folderSelectionVm.ShowAsync(MugenMvvmToolkit.DataConstants.NavigationConstants.IsDialog.ToValue(true));
                    if (string.IsNullOrWhiteSpace(installLocation))
                    {
                        return;
                    }

                    // A fresh install downloads every item, so the total is the size of the whole
                    // sku. The token source is created only after a folder is chosen, so
                    // CancelDownload has nothing to cancel before then.
                    TotalSize = sku.Items.Sum(item => item.Size);
                    downloadCts = new CancellationTokenSource();
                    // Each pass catches its own errors, so a failed attempt shows its message and
                    // the loop moves on; with MaximumRetries at 1 the body runs once.
                    for (var attempt = 0; attempt < MaximumRetries; ++attempt)
                    {
                        try
                        {
                            IsDownloading = true;
                            var success = await DownloadItems(sku.Items, installLocation);
                            if (!success)
                            {
                                return;
                            }
                            // The order matters: the local sku info and the registry install
                            // location must both exist before UpdateState, which finds the install
                            // through the registry and reads the local info from there.
                            await distributionService.SetLocalSkuInfo(sku.Id, installLocation, sku);
                            registryService.SetInstallLocation(sku.Id, installLocation);
                            await UpdateState();
                        }
                        catch (OperationCanceledException)
                        {

                        }
                        catch (Exception exception)
                        {
                            Console.WriteLine(exception);
                            await messagePresenter.ShowAsync(
                                localizationManager.GetString("DownloadError"),
                                localizationManager.GetString("Error"),
                                MessageButton.Ok,
                                MessageImage.Error
                            );
                        }
                    }
                }
                finally
                {
                    IsDownloading = false;
                    downloadCts?.Dispose();
                    downloadCts = null;
                    DownloadSpeedInBytesPerSecond = 0;
                    TotalSize = 0;
                }
            }
        }

        private async Task<bool> DownloadItems(SkuItem[] items, string installLocation)
        {
            // This view model is passed as the progress sink with the current download token, or
            // DisposeCancellationToken when none exists. A false result shows the generic download
            // error here, so callers only need to stop; exceptions from the service go to the
            // caller's catch.
            if (await downloadService.DownloadItems(items, installLocation, this, MaximumRetries, downloadCts?.Token ?? DisposeCancellationToken))
            {
                return true;
            }

            await messagePresenter.ShowAsync(
                localizationManager.GetString("DownloadError"),
                localizationManager.GetString("Error"),
                MessageButton.Ok,
                MessageImage.Error
            );
            return false;
        }

        public long BytesDownloaded
        {
            get => bytesDownloaded;
            set
            {
                // Setting the same value raises nothing. DownloadedBytesString is raised too
                // because it is built from this value.
                if (value == bytesDownloaded) return;
                bytesDownloaded = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DownloadedBytesString));
            }
        }

        public long DownloadSpeedInBytesPerSecond
        {
            get => downloadSpeedInBytesPerSecond;
            set
            {
                // The speed text is built from this value, so it is notified along with it; the
                // download finally blocks set it back to 0.
                if (value == downloadSpeedInBytesPerSecond) return;
                downloadSpeedInBytesPerSecond = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DownloadSpeedString));
            }
        }

        public long TotalSize
        {
            get => totalSize;
            set
            {
                // DownloadedBytesString shows this value as its denominator, so both properties
                // are notified.
                if (value == totalSize) return;
                totalSize = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(DownloadedBytesString));
            }
        }

        public string? Version { get; set; }

        protected override async void OnInitialized()
        {
            base.OnInitialized();

            // Errors from the first state check are written to the console and rethrown out of
            // this async void method, so the autostart step below never runs.
            try
            {
                await UpdateState();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            if (QuaveRixApp.Autostart)
            {
                // Autostart plays only when the first check finds Ready; the launcher then closes
                // even if Play showed an error, since Play catches its own failures.
                if (State == SkuState.Ready)
                {
                    await Play();
                    await this.CloseAsync();
                }
            }
        }

        private Task UpdateState()
        {
            return Task.Run(async () =>
            {
                // The whole check runs on the thread pool and the view model stays busy until the
                // lambda ends and the busy token is disposed.
                using var _ = BeginBusy();
                var skuId = "fe";
                var installLocation = await registryService.GetInstallLocation(skuId);
                var isInstalled = !string.IsNullOrWhiteSpace(installLocation);
                var sku = await distributionService.GetSkuInfo(skuId);
                // A missing remote sku only shows an error; the check goes on, so an installed
                // product can still be reported Ready.
                if (sku == null)
                {
                    logger.Error($"Failed to get sku info: [{skuId}]");
                    await messagePresenter.ShowAsync(
                        localizationManager.GetString("FailedToGetSkuInfo"),
                        localizationManager.GetString("Error"),
                        MessageButton.Ok,
                        MessageImage.Error
                    );
                }

                // When nothing is installed, State and CurrentVersion keep their previous values.
                if (isInstalled)
                {
                    var currentSkuInfo = await distributionService.GetLocalSkuInfo(installLocation!);

                    // No local info gives NotInstalled, and an unknown remote sku gives Ready.
                    // Otherwise a different Id gives NotInstalled, and a different Version gives
                    // NeedUpdate: local 1.2 against remote 1.3 is NeedUpdate. A null Id or Version
                    // in the local info falls through to Ready.
                    if (currentSkuInfo is null)
                    {
                        State = SkuState.NotInstalled;
                    }
                    else if (sku is null)
                    {
                        State = SkuState.Ready;
                    }
                    else
                    {
                        State = currentSkuInfo switch
                        {
                            null => SkuState.NotInstalled,
                            { Id: { } id } when id != sku.Id => SkuState.NotInstalled,
                            { Version: { } version } when version != sku.Version => SkuState.NeedUpdate,
                            _ => SkuState.Ready
                        };
                    }

                    // CurrentVersion is taken from the local sku info only when the install counts
                    // as this product.
                    if (State != SkuState.NotInstalled)
                    {
                        CurrentVersion = currentSkuInfo!.Version;
                    }
                }
            });
        }

        public string? CurrentVersion
        {
            get => currentVersion;
            set
            {
                if (value == currentVersion) return;
                currentVersion = value;
                OnPropertyChanged();
            }
        }
        public SkuState State
        {
            get => state;
            set
            {
                if (value == state) return;
                state = value;
                OnPropertyChanged();
            }
        }

        public bool IsDownloading
        {
            get => isDownloading;
            set
            {
                if (value == isDownloading) return;
                isDownloading = value;
                OnPropertyChanged();
            }
        }

        public ICommand InstallCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand PlayCommand { get; }
        public ICommand OpenUrlCommand { get; }
        public ICommand CancelDownloadCommand { get; }
        public ICommand LogoutCommand { get; }

        /// <summary>
        /// The speed is cast to ulong, formatted by BytesToKindString and followed by a slash and
        /// the localized word for seconds.
        /// </summary>
        public string DownloadSpeedString => $"{((ulong)DownloadSpeedInBytesPerSecond).BytesToKindString(localizationManager)}/{localizationManager.GetString("Seconds")}";

        /// <summary>
        /// Reads as downloaded / total, with both values formatted the same way as the speed.
        /// </summary>
        public string DownloadedBytesString => $"{((ulong)BytesDownloaded).BytesToKindString(localizationManager)} / {((ulong)TotalSize).BytesToKindString(localizationManager)}";

        private IDownloadStatusAware.Status currentStatus;
        public IDownloadStatusAware.Status CurrentStatus
        {
            get => currentStatus;
            set
            {
                if (value == currentStatus) return;
                currentStatus = value;
                OnPropertyChanged();
                // StatusString is derived from this value, so it is notified as well.
                OnPropertyChanged(nameof(StatusString));
            }
        }

        public string StatusString
        {
            // Status is checked as flags in a fixed order: Downloading, then Verifying, Failed and
            // InQueue. A value holding both Downloading and InQueue therefore shows the
            // downloading text, and a value with none of them shows an empty string.
            get => this.CurrentStatus switch
            {
                var status when status.HasFlag(IDownloadStatusAware.Status.Downloading) => localizationManager.GetString("StatusDownloading"),
                var status when status.HasFlag(IDownloadStatusAware.Status.Verifying) => localizationManager.GetString("StatusVerifying"),
                var status when status.HasFlag(IDownloadStatusAware.Status.Failed) => localizationManager.GetString("StatusFailed"),
                var status when status.HasFlag(IDownloadStatusAware.Status.InQueue) => localizationManager.GetString("StatusInQueue"),
                _ => ""
            };
        }
    }
}

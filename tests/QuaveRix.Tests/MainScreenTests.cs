using MugenMvvmToolkit.Models;
using QuaveRix.Models;
using QuaveRix.Services;
using QuaveRix.Services.Impl;
using QuaveRix.Views.FeMain;
using QuaveRix.Views.FolderSelect;
using QuaveRix.Views.UpdateDownload;
using Xunit;

namespace QuaveRix.Tests
{
    public class MainScreenTests : IDisposable
    {
        private readonly TestEnvironment env = new TestEnvironment();
        private readonly string folder;

        public MainScreenTests()
        {
            folder = Path.Combine(env.Content, "install");
            env.Get<IRegistryService>().SetInstallLocation("fe", "");
            Put("fe/bin/FrontEdge.exe", "game");
            Put("fe/data/level.dat", "level");
            Put("fe.version", "1.0.0.0");
        }

        public void Dispose() => env.Dispose();

        private void Put(string path, string text)
        {
            path = Path.Combine(env.Content, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private string Text(string key) => env.Get<ILocalizationManager>().GetString(key);

        private async Task SignIn()
        {
            await env.SignUp("fe@example.com", "secret");
            Assert.True((await env.Get<IAuthenticationService>().Login("fe@example.com", "secret")).IsSuccess);
        }

        // Initializes the screen as the view model provider does and waits until UpdateState ends.
        private async Task<FeMainViewModel> Open()
        {
            var vm = env.Get<FeMainViewModel>();
            var updated = new TaskCompletionSource<bool>();
            vm.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(vm.IsBusy) && !vm.IsBusy)
                    updated.TrySetResult(true);
            };
            vm.InitializeViewModel(new DataContext());
            await Wait.Within(updated.Task);
            return vm;
        }

        private static Task Run(System.Windows.Input.ICommand command) => Wait.Within(((RelayCommandBase)command).ExecuteAsync(null));

        private Task Install(FeMainViewModel vm)
        {
            env.Presenter.Answer = shown =>
            {
                if (!(shown is FolderSelectViewModel select))
                    return Task.CompletedTask;
                select.InstallLocation = folder;
                return Run(select.OkCommand);
            };
            return Run(vm.InstallCommand);
        }

        [Fact]
        public async Task StateFollowsRegistryAndLocalVersion()
        {
            await SignIn();
            Assert.Equal(SkuState.NotInstalled, (await Open()).State);
            env.Get<IRegistryService>().SetInstallLocation("fe", folder);
            Put("install/productInfo.json", "{\"Id\":\"fe\",\"Version\":\"0.9.0.0\"}");
            var vm = await Open();
            Assert.Equal((SkuState.NeedUpdate, "0.9.0.0"), (vm.State, vm.CurrentVersion));
            Put("install/productInfo.json", "{\"Id\":\"fe\",\"Version\":\"1.0.0.0\"}");
            vm = await Open();
            Assert.Equal((SkuState.Ready, "1.0.0.0"), (vm.State, vm.CurrentVersion));
        }

        [Fact]
        public async Task InstallDownloadsCheckedFilesAndRecordsThem()
        {
            await SignIn();
            var vm = await Open();
            long total = 0;
            vm.PropertyChanged += (s, a) => total = Math.Max(total, vm.TotalSize);
            await Install(vm);
            Assert.Equal("game", File.ReadAllText(Path.Combine(folder, "bin", "FrontEdge.exe")));
            Assert.Equal("level", File.ReadAllText(Path.Combine(folder, "data", "level.dat")));
            var info = File.ReadAllText(Path.Combine(folder, "productInfo.json"));
            Assert.Contains("data/level.dat", info);
            Assert.DoesNotContain("/files/", info);
            Assert.Equal(folder, await env.Get<IRegistryService>().GetInstallLocation("fe"));
            Assert.Equal((SkuState.Ready, "1.0.0.0", false), (vm.State, vm.CurrentVersion, vm.IsDownloading));
            Assert.Equal(9, total);
            await Wait.Until(() => vm.BytesDownloaded == 9);
            Assert.Empty(env.Presenter.Messages);
        }

        [Fact]
        public async Task FolderSelectRefusesInvalidPathAndStoresChoice()
        {
            var store = env.Get<IStoreService>();
            store.SetValue(StoreKeys.InstallLocation, "/stored/place");
            var select = env.ViewModel<FolderSelectViewModel>();
            Assert.Equal("/stored/place", select.InstallLocation);
            select.InstallLocation = "bad\0path";
            await Run(select.OkCommand);
            Assert.Equal(new[] { Text("PathIsInvalid") }, env.Presenter.Messages);
            Assert.Null(select.Result);
            select.InstallLocation = "games/fe";
            await Run(select.OkCommand);
            Assert.Equal(Path.GetFullPath("games/fe"), select.Result);
            Assert.Equal(select.Result, store.GetValue(StoreKeys.InstallLocation));
        }

        [Fact]
        public async Task UpdateDeletesRemovedAndFetchesChangedFiles()
        {
            Put("fe/data/old.dat", "old");
            await SignIn();
            await Install(await Open());
            File.Delete(Path.Combine(env.Content, "fe", "data", "old.dat"));
            Put("fe/bin/FrontEdge.exe", "game 2");
            Put("fe.version", "1.1.0.0");
            // Unchanged on the server, so the local copy is not fetched again.
            Put("install/data/level.dat", "kept");
            var vm = await Open();
            Assert.Equal(SkuState.NeedUpdate, vm.State);
            await Run(vm.UpdateCommand);
            Assert.False(File.Exists(Path.Combine(folder, "data", "old.dat")));
            Assert.Equal("game 2", File.ReadAllText(Path.Combine(folder, "bin", "FrontEdge.exe")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, "data", "level.dat")));
            var info = File.ReadAllText(Path.Combine(folder, "productInfo.json"));
            Assert.DoesNotContain("old.dat", info);
            Assert.Equal((SkuState.Ready, "1.1.0.0"), (vm.State, vm.CurrentVersion));

            // Only the version changes: nothing to fetch, the update still completes.
            Put("fe.version", "1.2.0.0");
            vm = await Open();
            await Run(vm.UpdateCommand);
            Assert.Equal((SkuState.Ready, "1.2.0.0", false), (vm.State, vm.CurrentVersion, vm.IsDownloading));
            Assert.Empty(env.Presenter.Messages);

            // Without the local product info the update shows the error.
            File.Delete(Path.Combine(folder, "productInfo.json"));
            await Run(vm.UpdateCommand);
            Assert.Equal(new[] { Text("DownloadError") }, env.Presenter.Messages);
            Assert.False(vm.IsDownloading);
        }

        [Fact]
        public async Task CancelStopsRunningDownload()
        {
            await SignIn();
            var vm = await Open();
            // Yes is answered as the first file starts downloading.
            vm.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName == nameof(vm.CurrentStatus) && vm.CurrentStatus.HasFlag(IDownloadStatusAware.Status.Downloading) && env.Presenter.Messages.Count == 0)
                    vm.CancelDownloadCommand.Execute(null);
            };
            await Install(vm);
            Assert.Equal(new[] { Text("AreYouSureToCancelDownload") }, env.Presenter.Messages);
            Assert.False(File.Exists(Path.Combine(folder, "bin", "FrontEdge.exe")));
            Assert.False(File.Exists(Path.Combine(folder, "productInfo.json")));
            Assert.Equal("", await env.Get<IRegistryService>().GetInstallLocation("fe"));
            Assert.Equal((SkuState.NotInstalled, false), (vm.State, vm.IsDownloading));
        }

        [Fact]
        public async Task LogoutAsksThenDropsTokenAndStartsAgain()
        {
            await SignIn();
            var store = env.Get<IStoreService>();
            store.SetValue(StoreKeys.AuthToken, env.Get<IAuthenticationService>().AuthToken, true);
            var vm = await Open();
            env.Presenter.Reply = MessageResult.No;
            await Run(vm.LogoutCommand);
            Assert.NotNull(store.GetValue(StoreKeys.AuthToken, true));
            env.Presenter.Reply = MessageResult.Yes;
            await Run(vm.LogoutCommand);
            Assert.Equal(new[] { Text("AreYouSureToLogout"), Text("AreYouSureToLogout") }, env.Presenter.Messages);
            Assert.Null(store.GetValue(StoreKeys.AuthToken, true));
            Assert.Null(env.Get<IAuthenticationService>().AuthToken);
            Assert.Equal(new[] { "Start" }, env.Start.Calls);
        }

        [Fact]
        public void OpenUrlNeedsUrl()
        {
            var command = env.Get<FeMainViewModel>().OpenUrlCommand;
            Assert.False(command.CanExecute(""));
            Assert.True(command.CanExecute("https://studio.example/"));
        }

        [Fact]
        public async Task LauncherUpdateDownloadsCheckedArchive()
        {
            Put("launcher/QuaveRix.zip", "archive");
            Put("launcher.version", "9.0.0.0");
            async Task<(UpdateDownloadViewModel, string)> Download(string hash = null)
            {
                var info = await env.Get<IUpdateChecker>().GetLatestVersionInfo();
                Assert.Equal("9.0.0.0", info.Version);
                info.Items[0].XxHash = hash ?? info.Items[0].XxHash;
                var vm = env.ViewModel<UpdateDownloadViewModel>(UpdateDownloadViewModel.SkuInfoData.ToValue(info));
                await Wait.Until(() => vm.Result.Path != null);
                Assert.Equal(vm.Result.Result ? info.Items[0].Path : "", vm.Result.Path);
                var text = File.ReadAllText(info.Items[0].Path);
                File.Delete(info.Items[0].Path);
                return (vm, text);
            }

            var (good, archive) = await Download();
            Assert.True(good.Result.Result);
            Assert.Equal("archive", archive);
            Assert.Empty(env.Presenter.Messages);
            var (bad, _) = await Download("0000000000000000");
            Assert.Equal((false, ""), bad.Result);
            Assert.Equal(new[] { Text("FailedToDownloadUpdate") }, env.Presenter.Messages);
            // An error status is a failed download, not a file.
            Assert.Equal((false, ""), await env.Get<UpdateChecker>().Download(QuaveRixApp.LauncherUpdateHost + "files/launcher/missing.zip"));
        }
    }

    internal static class Wait
    {
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 500 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        public static async Task<T> Within<T>(Task<T> task)
        {
            await Within((Task)task);
            return await task;
        }

        public static async Task Within(Task task)
        {
            if (await Task.WhenAny(task, Task.Delay(15000)) != task)
                throw new TimeoutException();
            await task;
        }
    }
}

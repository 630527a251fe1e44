using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using MugenMvvmToolkit;
using MugenMvvmToolkit.Infrastructure;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Callbacks;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using QuaveRix.Services;
using Xunit;

// The toolkit's container and the launcher's hosts are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaveRix.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free loopback port over a new content folder, points the
    /// launcher's hosts at it and joins the launcher's services through QuaveRixBootstrapper.
    /// Only what would open a window is replaced: dialogs, messages and screen starts.
    /// </summary>
    public class TestEnvironment : IDisposable
    {
        public readonly string Content = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly StudioServer.Server Server;
        public readonly PresenterDouble Presenter = new PresenterDouble();
        public readonly StartDouble Start = new StartDouble();

        public TestEnvironment()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            Directory.CreateDirectory(Content);
            Server = new StudioServer.Server(prefix, Content);
            Server.Start();
            QuaveRixApp.AuthenticationHost = QuaveRixApp.DistributionHost = QuaveRixApp.LauncherUpdateHost = prefix;
            QuaveRixApp.Autostart = false;

            ToolkitServiceProvider.IocContainer = new IocContainer();
            // The bootstrapper's constructor only sets the WPF application's shutdown mode.
            var bootstrapper = (QuaveRixBootstrapper)FormatterServices.GetUninitializedObject(typeof(QuaveRixBootstrapper));
            bootstrapper.Initialize();
            var container = ToolkitServiceProvider.IocContainer;
            container.BindToConstant(bootstrapper);
            container.BindToConstant<IDialogPresenter>(Presenter);
            container.BindToConstant<IMessagePresenterEx>(Presenter);
            container.BindToConstant<IApplicationStartService>(Start);
            var presenter = container.Get<IViewModelPresenter>();
            presenter.DynamicPresenters.Clear();
            presenter.DynamicPresenters.Add(Presenter);
        }

        public T Get<T>() => ToolkitServiceProvider.Get<T>();

        public T ViewModel<T>(params DataConstantValue[] values) where T : IViewModel
            => Get<IViewModelProvider>().GetViewModel<T>(values);

        /// <summary>
        /// Registers and confirms a user on the server stand-in.
        /// </summary>
        public async Task SignUp(string email, string password, string username = "player")
        {
            var authentication = Get<IAuthenticationService>();
            Assert.True((await authentication.Register(email, username, password)).IsSuccess);
            Assert.True((await authentication.ConfirmEmail(email, Server.LastCode(email))).IsSuccess);
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Content, true);
        }
    }

    /// <summary>
    /// Stands where dialogs, message boxes and windows would open: each shown view model is handed
    /// to Answer, each message is recorded and answered with Reply.
    /// </summary>
    public class PresenterDouble : IDialogPresenter, IMessagePresenterEx, IDynamicViewModelPresenter
    {
        public readonly List<string> Messages = new List<string>();
        public readonly List<IViewModel> Shown = new List<IViewModel>();
        public Func<IViewModel, Task> Answer = _ => Task.CompletedTask;
        public MessageResult Reply = MessageResult.Yes;

        public int Priority => 0;

        public IAsyncOperation TryShowAsync(IDataContext context, IViewModelPresenter parentPresenter)
        {
            context.TryGetData(MugenMvvmToolkit.DataConstants.NavigationConstants.ViewModel, out var viewModel);
            var operation = new ShowOperation(viewModel);
            Shown.Add(viewModel);
            Answer(viewModel);
            return operation;
        }

        public async Task<bool?> ShowAsync(IViewModel viewModel, IDataContext context = null, bool useRootDialog = true)
        {
            Shown.Add(viewModel);
            await Answer(viewModel);
            return true;
        }

        public async Task<T> ShowAsync<T>(IHasResultViewModel<T> viewModel, IDataContext context = null, bool useRootDialog = true)
        {
            Shown.Add(viewModel);
            await Answer(viewModel);
            return viewModel.Result;
        }

        public Task CloseAsync(IViewModel viewModel) => Task.CompletedTask;

        public Task ShowMessageAsync(string title, string message, bool useRootDialog = true)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }

        public Task<MessageResult> ShowAsync(string messageBoxText, string caption = "", MessageButton button = MessageButton.Ok,
            MessageImage icon = MessageImage.None, MessageResult defaultResult = MessageResult.None, IDataContext context = null)
        {
            Messages.Add(messageBoxText);
            return Task.FromResult(button == MessageButton.Ok ? MessageResult.Ok : Reply);
        }

        public Task<MessageResult> ShowAsync(IViewModel parentModel, string message, string caption = "", MessageButton button = MessageButton.Ok,
            MessageImage icon = MessageImage.None, MessageResult defaultResult = MessageResult.None, IDataContext context = null)
            => ShowAsync(message, caption, button, icon, defaultResult, context);
    }

    /// <summary>
    /// Records which screen the launcher starts instead of opening its window.
    /// </summary>
    public class StartDouble : IApplicationStartService
    {
        public readonly List<string> Calls = new List<string>();
        public (string Email, string Password) Login;

        public Task CheckForUpdates() => Record("CheckForUpdates");

        public Task Start() => Record("Start");

        public Task StartLogin(string username = null, string password = null)
        {
            Login = (username, password);
            return Record("Login");
        }

        public Task StartRegistration() => Record("Registration");

        public Task StartMain() => Record("Main");

        private Task Record(string call)
        {
            lock (Calls)
                Calls.Add(call);
            return Task.CompletedTask;
        }
    }
}

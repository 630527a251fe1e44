using System.ComponentModel;
using System.Windows.Input;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using QuaveRix.Services;
using QuaveRix.Services.Impl;
using QuaveRix.Views.EmailConfirmation;
using QuaveRix.Views.Login;
using QuaveRix.Views.Registration;
using QuaveRix.Views.ResetPassword;
using Xunit;

namespace QuaveRix.Tests
{
    public class AccountTests : IDisposable
    {
        private const string Mail = "ann@example.com";
        private readonly TestEnvironment env = new TestEnvironment();

        public void Dispose() => env.Dispose();

        internal static Task Run(ICommand command) => ((AsyncRelayCommand)command).ExecuteAsync(null);

        private string L(string key) => env.Get<ILocalizationManager>().GetString(key);

        private IAuthenticationService Auth => env.Get<IAuthenticationService>();

        private string WrongCode() => env.Server.LastCode(Mail) == "000000" ? "111111" : "000000";

        internal static string[] Errors(INotifyDataErrorInfo viewModel, string property) => viewModel.GetErrors(property).Cast<string>().ToArray();

        private async Task<LoginViewModel> SignIn(string password, string email = Mail, bool keep = false)
        {
            var login = env.ViewModel<LoginViewModel>();
            login.Email = email;
            login.PasswordString = password;
            login.KeepLoggedIn = keep;
            await Run(login.LoginCommand);
            return login;
        }

        // Answers the code dialog with the code that the server issued.
        private Func<IViewModel, Task> ConfirmWithCode(string email) => async vm =>
        {
            var dialog = (NeedConfirmationViewModel)vm;
            dialog.ConfirmationCode = env.Server.LastCode(email);
            await Run(dialog.ConfirmCommand);
            Assert.True(dialog.Result);
        };

        [Fact]
        public async Task SignInStoresTokenOnlyWhenKeptAndStartsMain()
        {
            await env.SignUp(Mail, "secret");
            var store = env.Get<IStoreService>();
            await SignIn("secret", keep: true);
            Assert.Equal(Auth.AuthToken, store.GetValue(StoreKeys.AuthToken, true));
            await SignIn("secret");
            Assert.Null(store.GetValue(StoreKeys.AuthToken, true));
            Assert.Equal(new[] { "Main", "Main" }, env.Start.Calls);
        }

        [Fact]
        public async Task SignInWithWrongPasswordShowsFailureAndClearsPassword()
        {
            await env.SignUp(Mail, "secret");
            var login = await SignIn("wrong");
            Assert.Equal(new[] { L("LoginFailedMessage") }, env.Presenter.Messages);
            Assert.Equal(string.Empty, login.PasswordString);
            Assert.Empty(env.Start.Calls);
        }

        [Fact]
        public async Task SignInRefusesInvalidFieldsBeforeAnyRequest()
        {
            var empty = await SignIn(null, null);
            Assert.Equal(new[] { L("ProvideCorrectEmailAddress") }, Errors(empty, "Email"));
            Assert.Equal(new[] { L("EnterPassword") }, Errors(empty, "PasswordString"));
            var malformed = await SignIn("secret", "ann@example");
            Assert.Equal(new[] { L("ProvideCorrectEmailAddress") }, Errors(malformed, null));
            // A request would have failed at the server and shown the failure message.
            Assert.Empty(env.Presenter.Messages);
            Assert.Empty(env.Start.Calls);
        }

        [Fact]
        public async Task SignInOfUnconfirmedUserConfirmsCodeAndRetries()
        {
            Assert.True((await Auth.Register(Mail, "ann", "secret")).IsSuccess);
            env.Presenter.Answer = ConfirmWithCode(Mail);
            await SignIn("secret");
            Assert.IsType<NeedConfirmationViewModel>(Assert.Single(env.Presenter.Shown));
            Assert.Equal(new[] { "Main" }, env.Start.Calls);
        }

        [Fact]
        public async Task WrongConfirmationCodeSetsErrorOnCodeField()
        {
            Assert.True((await Auth.Register(Mail, "ann", "secret")).IsSuccess);
            var dialog = env.ViewModel<NeedConfirmationViewModel>(NeedConfirmationViewModel.UserEmail.ToValue(Mail));
            dialog.ConfirmationCode = WrongCode();
            string changed = null;
            dialog.ErrorsChanged += (sender, args) => changed = args.PropertyName;
            await Run(dialog.ConfirmCommand);
            Assert.True(dialog.HasErrors);
            Assert.Equal(nameof(dialog.ConfirmationCode), changed);
            Assert.Equal(new[] { L("ConfirmationCodeIsInvalid") }, Errors(dialog, nameof(dialog.ConfirmationCode)));
        }

        [Fact]
        public async Task RegistrationShowsServerErrorLocalizedAndLinksToLogin()
        {
            await env.SignUp(Mail, "secret");
            var registration = env.ViewModel<RegistrationViewModel>();
            registration.Email = Mail;
            registration.Username = "other";
            registration.PasswordString1 = registration.PasswordString2 = "pass";
            await Run(registration.RegisterCommand);
            Assert.Equal(L("Errors_Email"), registration.ErrorString);
            Assert.Equal(new[] { "", "" }, new[] { registration.PasswordString1, registration.PasswordString2 });
            await Run(registration.LoginCommand);
            Assert.Equal(new[] { "Login" }, env.Start.Calls);
            Assert.Equal((null, null), env.Start.Login);
        }

        [Fact]
        public async Task RegistrationOpensSignInWithNewCredentialsWhichSignsInAtOnce()
        {
            var registration = env.ViewModel<RegistrationViewModel>();
            registration.Email = "cid@example.com";
            registration.Username = "cid";
            registration.PasswordString1 = registration.PasswordString2 = "pass";
            await Run(registration.RegisterCommand);
            Assert.Equal(("cid@example.com", "pass"), env.Start.Login);
            env.Presenter.Answer = ConfirmWithCode("cid@example.com");
            env.ViewModel<LoginViewModel>(LoginViewModel.LoginEmail.ToValue(env.Start.Login.Email),
                LoginViewModel.LoginPassword.ToValue(env.Start.Login.Password));
            for (var i = 0; i < 200 && env.Start.Calls.Count < 2; i++)
                await Task.Delay(50);
            Assert.Equal(new[] { "Login", "Main" }, env.Start.Calls);
        }

        [Fact(Timeout = 30000)]
        public async Task PasswordResetSetsNewPasswordWithServerCode()
        {
            await env.SignUp(Mail, "secret");
            env.Presenter.Answer = async vm =>
            {
                if (vm is RequestMailViewModel request)
                {
                    request.Email = Mail;
                    await Run(request.SendResetRequestCommand);
                    return;
                }
                var set = (SetNewPasswordViewModel)vm;
                set.Code = env.Server.LastCode(Mail);
                set.Password = set.ConfirmPassword = "renewed";
                await Run(set.SetPasswordCommand);
            };
            await Run(env.ViewModel<LoginViewModel>().ForgotPasswordCommand);
            Assert.Equal(new[] { L("PasswordHasBeenChanged") }, env.Presenter.Messages);
            Assert.True((await Auth.Login(Mail, "renewed")).IsSuccess);
        }

        [Fact]
        public async Task PasswordResetWithWrongCodeShowsMessageAndClearsPasswords()
        {
            await env.SignUp(Mail, "secret");
            Assert.True((await Auth.GenerateResetPasswordToken(Mail)).IsSuccess);
            var set = env.ViewModel<SetNewPasswordViewModel>(SetNewPasswordViewModel.Email.ToValue(Mail));
            set.Code = WrongCode();
            set.Password = set.ConfirmPassword = "renewed";
            await Run(set.SetPasswordCommand);
            Assert.Equal(new[] { L("IncorrectCodeForPasswordReset") }, env.Presenter.Messages);
            Assert.Equal(new[] { "", "" }, new[] { set.Password, set.ConfirmPassword });
        }

        [Fact]
        public async Task StoredTokenIsReplacedByFreshOneAndUnknownTokenRefused()
        {
            await env.SignUp(Mail, "secret", "ann");
            var token = (await Auth.Login(Mail, "secret")).Payload;
            var store = env.Get<IStoreService>();
            store.SetValue(StoreKeys.AuthToken, token, true);
            // As ApplicationStartService.Start does with a stored token, in a new run.
            var authentication = new AuthenticationService(env.Get<ILocalizationManager>());
            var fresh = await authentication.ValidateToken(store.GetValue(StoreKeys.AuthToken, true));
            store.SetValue(StoreKeys.AuthToken, fresh, true);
            Assert.NotEqual(token, fresh);
            Assert.Equal(fresh, authentication.AuthToken);
            Assert.Equal("ann", authentication.Username);
            Assert.NotNull(await authentication.ValidateToken(store.GetValue(StoreKeys.AuthToken, true)));
            Assert.Null(await authentication.ValidateToken(token.Substring(0, token.LastIndexOf('.') + 1) + "AAAA"));
        }
    }
}

using QuaveRix.Services;
using QuaveRix.Views.Login;
using QuaveRix.Views.Registration;
using QuaveRix.Views.ResetPassword;
using Xunit;
using static QuaveRix.Tests.AccountTests;

namespace QuaveRix.Tests
{
    /// <summary>
    /// The validators as the bootstrapper registers them, through their view models.
    /// </summary>
    public class ValidatorTests : IDisposable
    {
        private readonly TestEnvironment env = new TestEnvironment();

        public void Dispose() => env.Dispose();

        private string[] L(string key) => new[] { env.Get<ILocalizationManager>().GetString(key) };

        [Fact]
        public async Task LoginValidatorSkipsUntouchedFormAndChecksEditedFields()
        {
            var login = env.ViewModel<LoginViewModel>();
            await login.ValidateAsync();
            Assert.True(login.IsValid);
            login.Email = "ann@example";
            Assert.Equal(L("ProvideCorrectEmailAddress"), Errors(login, "Email"));
            login.Email = "ann@example.com";
            login.PasswordString = "   ";
            Assert.True(login.IsValid);
            login.PasswordString = "";
            Assert.Equal(L("EnterPassword"), Errors(login, null));
        }

        [Fact]
        public async Task RegistrationValidatorChecksAllFieldsFromFirstSubmit()
        {
            var registration = env.ViewModel<RegistrationViewModel>();
            registration.Email = "cid@example";
            registration.Username = "  ";
            registration.PasswordString1 = "a";
            registration.PasswordString2 = "b";
            Assert.True(registration.IsValid);
            await Run(registration.RegisterCommand);
            Assert.Equal(L("ProvideCorrectEmailAddress"), Errors(registration, "Email"));
            Assert.Equal(L("FieldMustNotBeEmpty"), Errors(registration, "Username"));
            Assert.Equal(L("PasswordsMustBeTheSame"), Errors(registration, "PasswordString2"));
            Assert.Empty(Errors(registration, "PasswordString1"));
            Assert.Null(registration.ErrorString);
            registration.PasswordString2 = "a";
            Assert.Empty(Errors(registration, "PasswordString2"));
            registration.PasswordString1 = "";
            Assert.Equal(L("EnterPassword"), Errors(registration, "PasswordString1"));
            Assert.Equal(L("PasswordsMustBeTheSame"), Errors(registration, "PasswordString2"));
            Assert.Empty(env.Start.Calls);
        }

        [Fact]
        public async Task RequestMailValidatorChecksEmailFromFirstSubmit()
        {
            var request = env.ViewModel<RequestMailViewModel>();
            request.Email = "ann@example";
            Assert.True(request.IsValid);
            await Run(request.SendResetRequestCommand);
            Assert.Equal(L("ProvideCorrectEmailAddress"), Errors(request, "Email"));
            Assert.Null(request.ErrorMessage);
            request.Email = "ann@example.com";
            Assert.True(request.IsValid);
        }

        [Fact]
        public async Task SetNewPasswordValidatorChecksBothPasswordsFromFirstSubmit()
        {
            var set = env.ViewModel<SetNewPasswordViewModel>(SetNewPasswordViewModel.Email.ToValue("ann@example.com"));
            set.Password = set.ConfirmPassword = "";
            Assert.True(set.IsValid);
            await Run(set.SetPasswordCommand);
            Assert.Equal(L("EnterPassword"), Errors(set, "Password"));
            Assert.Equal(L("EnterPassword"), Errors(set, "ConfirmPassword"));
            Assert.Empty(env.Presenter.Messages);
            set.Password = "a";
            Assert.Equal(L("PasswordsMustBeTheSame"), Errors(set, null));
            set.ConfirmPassword = "a";
            Assert.True(set.IsValid);
        }
    }
}

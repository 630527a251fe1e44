using MugenMvvmToolkit;
using MugenMvvmToolkit.Models;
using QuaveRix.Services;
using QuaveRix.Views.Login;
using Xunit;

namespace QuaveRix.Tests
{
    public class AccountTests : IDisposable
    {
        private readonly TestEnvironment env = new TestEnvironment();

        public void Dispose() => env.Dispose();

        [Fact]
        public async Task SignInKeepsTokenAndStartsMain()
        {
            await env.SignUp("ann@example.com", "secret");
            var login = env.ViewModel<LoginViewModel>();
            login.Email = "ann@example.com";
            login.PasswordString = "secret";
            login.KeepLoggedIn = true;
            await ((AsyncRelayCommand)login.LoginCommand).ExecuteAsync(null);
            Assert.Equal(new[] { "Main" }, env.Start.Calls);
            Assert.Equal(env.Get<IAuthenticationService>().AuthToken, env.Get<IStoreService>().GetValue(StoreKeys.AuthToken, true));
        }
    }
}

/*
 * Runs the login screen: Email and PasswordString are validated, then sent to the authentication
 * service. On success the returned token is saved or removed according to KeepLoggedIn, the main
 * screen starts, and this view closes. While the service reports an unconfirmed email, a
 * confirmation dialog is shown and login is retried until the outcome changes or the user
 * declines. ForgotPassword chains a request-mail dialog and a set-new-password dialog, then
 * reports success. Credentials can arrive in the initialization context under LoginEmail and
 * LoginPassword, and when both are present a login starts at once.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using QuaveRix.Services;
using QuaveRix.Services.Impl;
using QuaveRix.Views.EmailConfirmation;
using QuaveRix.Views.ResetPassword;
using Easy.Logger.Interfaces;
using MugenMvvmToolkit;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.Login
{
    public class LoginViewModel : ValidatableViewModel
    {
        /// <summary>
        /// These are context keys for passing starting credentials in; OnInitializing copies them
        /// into the properties and removes them.
        /// </summary>
        public static DataConstant<string> LoginEmail = DataConstant.Create<string>(typeof(LoginViewModel), nameof(LoginEmail), false);
        public static DataConstant<string> LoginPassword = DataConstant.Create<string>(typeof(LoginViewModel), nameof(LoginPassword), false);

        private readonly IAuthenticationService authenticationService;
        private readonly IApplicationStartService applicationStartService;
        private readonly IStoreService storeService;
        private readonly IDialogPresenter dialogPresenter;
        private readonly ILocalizationManager localizationManager;
        private readonly IEasyLogger logger;
        private string email;
        private string passwordString;

        public LoginViewModel(IAuthenticationService authenticationService, 
                              IApplicationStartService applicationStartService,
                              IStoreService storeService,
                              IDialogPresenter dialogPresenter,
                              ILocalizationManager localizationManager,
                              ILogService logService)
        {
            logger = logService.GetLogger<LoginViewModel>();
            this.authenticationService = authenticationService;
            this.applicationStartService = applicationStartService;
            this.storeService = storeService;
            this.dialogPresenter = dialogPresenter;
            this.localizationManager = localizationManager;
            
            LoginCommand = new AsyncRelayCommand(Login, null, false, this);
            RegisterCommand = new AsyncRelayCommand(Register);
            ForgotPasswordCommand = new AsyncRelayCommand(ForgotPassword, true);
        }

        private async Task ForgotPassword()
        {
            bool passwordChanged = false;
            // Each dialog view model is disposed when its using block ends. The new-password
            // dialog only opens if the request-mail dialog returned true.
            using (var requestMailViewModel = GetViewModel<RequestMailViewModel>())
            {
                if (await requestMailViewModel.ShowAsync())
                {
                    var email = requestMailViewModel.Email;
                    using (var setNewPasswordViewModel = GetViewModel<SetNewPasswordViewModel>(SetNewPasswordViewModel.Email.ToValue(email)))
                    {
                        if (await setNewPasswordViewModel.ShowAsync())
                            passwordChanged = true;
                    }
                }
            }

            if (passwordChanged)
            {
                await dialogPresenter.ShowMessageAsync(
                    localizationManager.GetString("Success"),
                    localizationManager.GetString("PasswordHasBeenChanged")
                );
            }
        }

        protected override void OnInitializing(IDataContext context)
        {
            base.OnInitializing(context);
            if (context.TryGetData(LoginEmail, out string loginEmail))
            {
                // The entry is removed once copied, so the context no longer holds the credential.
                context.Remove(LoginEmail);
                Email = loginEmail;
            }
            if (context.TryGetData(LoginPassword, out string loginPassword))
            {
                context.Remove(LoginPassword);
                PasswordString = loginPassword;
            }

            // Automatic login only happens when both values were supplied. The task is not
            // awaited, so initialization returns before login finishes.
            if (Email != null && PasswordString != null)
                Login();
        }

        private async Task Register()
        {
            await applicationStartService.StartRegistration();
            await this.CloseAsync();
        }

        private async Task Login()
        {
            // Setting this flag makes the validator report empty fields too, so pressing Login on
            // a blank form shows errors. The flag stays in the metadata afterwards.
            Settings.Metadata.AddOrUpdate(ValidationConstants.IsNeedToValidate, string.Empty);

            await ValidateAsync();
            if (IsValid)
            {
                var loginResult = await TryLogin();
                // If the user declines confirmation, the loop breaks and loginResult keeps the
                // unconfirmed-email result.
                while (loginResult.ErrorCode == ErrorCodes.EmailIsNotConfirmed)
                {
                    using (var vm = GetViewModel<NeedConfirmationViewModel>(
                        NeedConfirmationViewModel.UserEmail.ToValue(Email)))
                    {
                        bool isConfirmed = await dialogPresenter.ShowAsync(vm);
                        if (!isConfirmed)
                        {
                            break;
                        }

                        loginResult = await TryLogin();
                    }
                }

                // Only a generic localized message is shown; the result's ErrorString is not
                // displayed. The password is cleared for re-entry.
                if (loginResult.IsFailed)
                {
                    PasswordString = string.Empty;
                    await dialogPresenter.ShowMessageAsync(
                        localizationManager.GetString("Error"),
                        localizationManager.GetString("LoginFailedMessage")
                    );
                    return;
                }

                // The Payload of a successful result is treated as the auth token.
                SaveTokenIfNecessary(loginResult.Payload);
                await applicationStartService.StartMain();
                await this.CloseAsync();
            }
        }

        /// <summary>
        /// The token is stored only when KeepLoggedIn is set and a token came back. In every other
        /// case any stored token is removed.
        /// </summary>
        private void SaveTokenIfNecessary(string token)
        {
            if (KeepLoggedIn && token != null)
            {
                storeService.SetValue(StoreKeys.AuthToken, token, true);
            }
            else
            {
                storeService.RemoveKey(StoreKeys.AuthToken);
            }
        }

        /// <summary>
        /// The busy state lasts for the call. An exception is logged and turned into an Unknown
        /// result carrying its message, so Login never sees a throw from the service.
        /// </summary>
        private async Task<RequestResult> TryLogin()
        {
            using (BeginBusy())
            {
                try
                {
                    return await authenticationService.Login(Email, PasswordString);
                }
                catch (System.Exception e)
                {
                    logger.Error(e);
                    return new RequestResult()
                    {
                        ErrorCode = ErrorCodes.Unknown,
                        ErrorString = e.Message,
                    };
                }
            }
        }

        public ICommand LoginCommand { get; }
        public ICommand ForgotPasswordCommand { get; }
        public ICommand RegisterCommand { get; }

        public string Email
        {
            get => email;
            set
            {
                // Equal values return early so no change notification is raised.
                if (value == email)
                    return;
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string PasswordString
        {
            get => passwordString;
            set
            {
                if (value == passwordString)
                    return;
                passwordString = value;
                OnPropertyChanged(nameof(PasswordString));
            }
        }

        /// <summary>
        /// This is a plain auto-property with no change notification, read only when the token is
        /// saved.
        /// </summary>
        public bool KeepLoggedIn { get; set; }
    }
}

/*
 * Runs the registration form: email, username and two password fields are validated, then the
 * authentication service registers the account. On success the login screen is started with the
 * new email and the first password, and this view closes. On failure both passwords are cleared
 * and the service's error text goes into ErrorString. LoginCommand leaves registration by starting
 * the login screen with no credentials.
 */
using MugenMvvmToolkit;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using QuaveRix.Services.Impl;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;
using QuaveRix.Services;

namespace QuaveRix.Views.Registration
{
    public class RegistrationViewModel : ValidatableViewModel
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IApplicationStartService applicationStartService;
        private readonly ILocalizationManager localizationManager;
        private string email;
        private string passwordString1;
        private string passwordString2;
        private string username;
        private string errorString;

        public RegistrationViewModel(IAuthenticationService authenticationService, 
                                     IApplicationStartService applicationStartService,
                                     ILocalizationManager localizationManager)
        {
            this.authenticationService = authenticationService;
            this.applicationStartService = applicationStartService;
            this.localizationManager = localizationManager;

            // The command's can-execute check reads IsValid, so Register is blocked while
            // validation errors remain.
            RegisterCommand = new AsyncRelayCommand(Register, () => IsValid, this);
            LoginCommand = new AsyncRelayCommand(GoToLogin, true);
        }

        private async Task GoToLogin()
        {
            await applicationStartService.StartLogin(null, null);
            await this.CloseAsync();
        }

        private async Task Register()
        {
            // Setting this flag makes empty fields count as errors once the user submits.
            Settings.Metadata.AddOrUpdate(ValidationConstants.IsNeedToValidate, string.Empty);

            await ValidateAsync();
            if (IsValid)
            {
                // Any error from a previous attempt is cleared before the new request.
                ErrorString = null;
                using (BeginBusy())
                {
                    // Exceptions from Register are not caught here. The using block still ends the
                    // busy state if one is thrown.
                    var result = await authenticationService.Register(Email, Username, PasswordString1);
                    if (result.IsFailed)
                    {
                        PasswordString1 = string.Empty;
                        PasswordString2 = string.Empty;
                        ErrorString = result.ErrorString;
                        return;
                    }

                    // PasswordString1 still holds the entered password on this path, because it is
                    // only cleared on failure.
                    await applicationStartService.StartLogin(Email, PasswordString1);    
                    await this.CloseAsync();
                }
            }
        }

        public string Email
        {
            get => email;
            set
            {
                if (value == email)
                    return;
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Username
        {
            get => username;
            set
            {
                if (value == username)
                    return;
                username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        public string PasswordString1
        {
            get => passwordString1;
            set
            {
                if (value == passwordString1)
                    return;
                passwordString1 = value;
                OnPropertyChanged(nameof(PasswordString1));
            }
        }

        public string PasswordString2
        {
            get => passwordString2;
            set
            {
                if (value == passwordString2)
                    return;
                passwordString2 = value;
                OnPropertyChanged(nameof(PasswordString2));
            }
        }

        /// <summary>
        /// This holds the service's message from the last failed registration and is reset at the
        /// start of each attempt.
        /// </summary>
        public string ErrorString
        {
            get => errorString;
            set
            {
                if (value == errorString)
                    return;
                errorString = value;
                OnPropertyChanged(nameof(ErrorString));
            }
        }

        public ICommand RegisterCommand { get; }

        public ICommand LoginCommand { get; }
    }
}

/*
 * Drives confirmation of a user's email by code. OnInitializing requires the email under the
 * UserEmail key, and Confirm sends it with the typed ConfirmationCode to the authentication
 * service. Success sets Result to true and closes the dialog; failure puts a localized text in
 * Message. Message also serves as the error state: HasErrors and GetErrors read it, and
 * ErrorsChanged is raised for ConfirmationCode whenever Confirm clears or sets it.
 */
using QuaveRix.Services;
using QuaveRix.Services.Impl;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace QuaveRix.Views.EmailConfirmation
{
    public class NeedConfirmationViewModel : CloseableViewModel, IHasResultViewModel<bool>, INotifyDataErrorInfo
    {
        private readonly IAuthenticationService authenticationService;
        private readonly ILocalizationManager localizationManager;
        private readonly IDialogPresenter dialogPresenter;
        private string confirmationCode;
        private string message;

        private string userEmail = null;

        public NeedConfirmationViewModel(IAuthenticationService authenticationService, ILocalizationManager localizationManager, IDialogPresenter dialogPresenter)
        {
            this.authenticationService = authenticationService;
            this.localizationManager = localizationManager;
            this.dialogPresenter = dialogPresenter;
            // The command can run only when the code is non-blank and exactly six characters long,
            // so "12345" or six spaces keep it disabled and "123456" enables it.
            ConfirmCommand = new AsyncRelayCommand(Confirm, () => !string.IsNullOrWhiteSpace(ConfirmationCode) && ConfirmationCode.Length == 6, this);
        }

        protected override void OnInitializing(IDataContext context)
        {

            base.OnInitializing(context);
            // Initialization throws ArgumentException when the email is absent, so this view model
            // cannot be shown without one.
            if (!context.TryGetData(UserEmail, out string userEmail))
                throw new ArgumentException("You must provide UserEmail");
            this.userEmail = userEmail;
        }

        public ICommand ConfirmCommand { get; }

        public string ConfirmationCode
        {
            get => confirmationCode;
            set
            {
                if (value == confirmationCode)
                    return;
                confirmationCode = value;
                OnPropertyChanged(nameof(ConfirmationCode));
            }
        }

        public string Message
        {
            get => message;
            set
            {
                if (value == message)
                    return;
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private async Task Confirm()
        {
            // Clear the earlier error first, so HasErrors is false while the request runs, and the
            // field drops it.
            Message = string.Empty;
            OnErrorsChanged(new DataErrorsChangedEventArgs(nameof(ConfirmationCode)));
            var result = await authenticationService.ConfirmEmail(userEmail, ConfirmationCode);
            if (result.IsSuccess)
            {
                // Result is set before the dialog is closed, so the value is already in place when
                // the close happens.
                Result = true;
                await dialogPresenter.CloseAsync(this);
            }
            else
            {
                // On a failed result, Result stays false and the dialog stays open, and this
                // localized text becomes the field's error.
                Message = localizationManager.GetString("ConfirmationCodeIsInvalid");
                OnErrorsChanged(new DataErrorsChangedEventArgs(nameof(ConfirmationCode)));
            }
        }

        /// <inheritdoc />
        public bool Result { get;  private set; }

        /// <summary>
        /// The propertyName is ignored, so the same single message is reported for every property
        /// while Message is non-empty.
        /// </summary>
        public IEnumerable GetErrors(string propertyName) => HasErrors ? new[] { Message } : Array.Empty<string>();

        public bool HasErrors => !string.IsNullOrEmpty(Message);

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected virtual void OnErrorsChanged(DataErrorsChangedEventArgs e)
        {
            ErrorsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// This is the key under which callers supply the email in the initialization context that
        /// OnInitializing reads.
        /// </summary>
        public static DataConstant<string> UserEmail = DataConstant.Create<string>(typeof(NeedConfirmationViewModel), nameof(UserEmail), true);
    }
}

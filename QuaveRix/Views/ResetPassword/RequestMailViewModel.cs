/*
 * Backs the screen that asks the server to send a password-reset code by email. Its command turns
 * validation on, validates, and stops if any field is invalid. Otherwise it sends the request
 * while the view model is busy. Success sets Result to true and closes the view, and failure shows
 * the server's error text in ErrorMessage.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using QuaveRix.Services;
using QuaveRix.Services.Impl;
using MugenMvvmToolkit.Interfaces.Models;
using MugenMvvmToolkit.Interfaces.ViewModels;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.ResetPassword;

public class RequestMailViewModel : ValidatableViewModel, IHasResultViewModel<bool>
{
	private readonly IAuthenticationService authenticationService;

	private string errorMessage;

	private string email;

	public string ErrorMessage
	{
		get
		{
			return errorMessage;
		}
		set
		{
			if (value != errorMessage)
			{
				errorMessage = value;
				OnPropertyChanged("ErrorMessage");
			}
		}
	}

	public string Email
	{
		get
		{
			return email;
		}
		set
		{
			if (value != email)
			{
				email = value;
				OnPropertyChanged("Email");
			}
		}
	}

	public bool Result { get; private set; }

	public ICommand SendResetRequestCommand { get; }

	public RequestMailViewModel(IAuthenticationService authenticationService)
	{
		this.authenticationService = authenticationService;
		SendResetRequestCommand = new AsyncRelayCommand(SendResetRequest);
	}

	private async Task SendResetRequest()
	{
		// Adding IsNeedToValidate enables the checks in RequestMailValidator, which return no
		// errors without it, so they apply from the first submit on.
		base.Settings.Metadata.AddOrUpdate(ValidationConstants.IsNeedToValidate, string.Empty);
		await ValidateAsync();
		if (!base.IsValid)
		{
			return;
		}
		// The busy scope covers both the request and the close or error handling that follows it.
		using (this.BeginBusy())
		{
			RequestResult requestResult = await authenticationService.GenerateResetPasswordToken(Email);
			if (requestResult.IsSuccess)
			{
				// Result is set before CloseAsync, so it already reads true once the view has
				// closed.
				Result = true;
				await this.CloseAsync();
			}
			else
			{
				ErrorMessage = requestResult.ErrorString;
			}
		}
	}
}

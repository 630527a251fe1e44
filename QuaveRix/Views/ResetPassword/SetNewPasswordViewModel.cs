/*
 * Backs the screen where a user enters the emailed reset code and the new password twice. The
 * target email address must arrive in the initialization context under the Email constant, and it
 * is kept privately for the request. The command enables validation and validates, and only when
 * all fields are valid does it send the email, code and password to the authentication service
 * while busy. On failure it clears both password fields, puts a localized incorrect-code message
 * in ErrorMessage and shows a dialog. On success it sets Result to true and closes.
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

public class SetNewPasswordViewModel : ValidatableViewModel, IHasResultViewModel<bool>
{
	private readonly IAuthenticationService authenticationService;

	private readonly ILocalizationManager localizationManager;

	private readonly IDialogPresenter dialogPresenter;

	/// <summary>
	/// Context key under which the opener passes the email address. OnInitializing copies it into
	/// the private email field.
	/// </summary>
	public static DataConstant<string> Email = DataConstant.Create<string>(typeof(SetNewPasswordViewModel), "Email", true);

	private string code;

	private string password;

	private string confirmPassword;

	private string errorMessage;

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

	public string Code
	{
		get
		{
			return code;
		}
		set
		{
			if (value != code)
			{
				code = value;
				OnPropertyChanged("Code");
			}
		}
	}

	public string Password
	{
		get
		{
			return password;
		}
		set
		{
			if (value != password)
			{
				password = value;
				OnPropertyChanged("Password");
			}
		}
	}

	public string ConfirmPassword
	{
		get
		{
			return confirmPassword;
		}
		set
		{
			if (value != confirmPassword)
			{
				confirmPassword = value;
				OnPropertyChanged("ConfirmPassword");
			}
		}
	}

	public ICommand SetPasswordCommand { get; }

	public bool Result { get; private set; }

	/// <summary>
	/// Filled only from the initialization context, and no public property exposes it.
	/// </summary>
	private string email;

	public SetNewPasswordViewModel(IAuthenticationService authenticationService, ILocalizationManager localizationManager, IDialogPresenter dialogPresenter)
	{
		this.authenticationService = authenticationService;
		this.localizationManager = localizationManager;
		this.dialogPresenter = dialogPresenter;
		SetPasswordCommand = new AsyncRelayCommand(SetPassword);
	}

	protected override void OnInitializing(IDataContext context)
	{
		base.OnInitializing(context);
		// Initialization throws ArgumentNullException when the context lacks the Email entry, so
		// the view model cannot open without it.
		if (context.TryGetData<string>(Email, out var data))
		{
			email = data;
			return;
		}
		throw new ArgumentNullException("Email");
	}

	private async Task SetPassword()
	{
		// Turns on SetNewPasswordValidator, which reports nothing until this key is present.
		base.Settings.Metadata.AddOrUpdate(ValidationConstants.IsNeedToValidate, string.Empty);
		await ValidateAsync();
		if (!base.IsValid)
		{
			return;
		}
		using (this.BeginBusy())
		{
			// Sends the email taken from the context, not from user input, together with the
			// entered code and password.
			RequestResult requestResult = await authenticationService.SetNewPassword(email, Code, Password);
			if (requestResult.IsFailed)
			{
				// Both fields are emptied after a rejected request so the user types them again.
				// Any failure is reported as an incorrect code, not with the service's own error
				// text.
				Password = string.Empty;
				ConfirmPassword = string.Empty;
				ErrorMessage = localizationManager.GetString("IncorrectCodeForPasswordReset");
				await dialogPresenter.ShowMessageAsync(localizationManager.GetString("Error"), ErrorMessage);
			}
			else
			{
				Result = true;
				await this.CloseAsync();
			}
		}
	}
}

/*
 * Validates the registration form's email, both password fields and username, and returns a map
 * from property name to a localized error message. A null property name checks every field. A
 * named property checks only the rules tied to it, and a change to either password re-runs the
 * match check. Nothing is reported until the validation metadata carries IsNeedToValidate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using QuaveRix.Services;
using QuaveRix.Views.Login;
using MugenMvvmToolkit.Infrastructure.Validation;
using MugenMvvmToolkit.Models;

namespace QuaveRix.Views.Registration;

public class RegistrationValidator : ValidatorBase<RegistrationViewModel>
{
	private readonly ILocalizationManager localizationManager;

	private readonly Regex emailValidationRegex = LoginValidator.EmailValidationRegex;

	public RegistrationValidator(ILocalizationManager localizationManager)
	{
		this.localizationManager = localizationManager;
	}

	protected override Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(string propertyName, CancellationToken token)
	{
		// Until IsNeedToValidate is present, every call returns the empty result, so fields the
		// user has not submitted show no errors.
		if (!base.Context.ValidationMetadata.Contains(ValidationConstants.IsNeedToValidate))
		{
			return ValidatorBase.EmptyResult;
		}
		Dictionary<string, IEnumerable> dictionary = new Dictionary<string, IEnumerable>();
		if (propertyName == null || propertyName == "Email")
		{
			string email = base.Instance.Email;
			// The whitespace test runs first, so the regex is never given a null address.
			if (string.IsNullOrWhiteSpace(email) || !emailValidationRegex.IsMatch(email))
			{
				dictionary.Add("Email", localizationManager.GetString("ProvideCorrectEmailAddress"));
			}
		}
		if ((propertyName == null || propertyName == "PasswordString1") && string.IsNullOrEmpty(base.Instance.PasswordString1))
		{
			dictionary.Add("PasswordString1", localizationManager.GetString("EnterPassword"));
		}
		if ((propertyName == null || propertyName == "PasswordString2") && string.IsNullOrEmpty(base.Instance.PasswordString2))
		{
			dictionary.Add("PasswordString2", localizationManager.GetString("EnterPassword"));
		}
		if (propertyName == null || propertyName == "PasswordString1" || propertyName == "PasswordString2")
		{
			// A mismatch overwrites any EnterPassword message already stored for PasswordString2.
			// With "abc" and an empty second field, that field shows PasswordsMustBeTheSame.
			if (base.Instance.PasswordString1 != base.Instance.PasswordString2)
			{
				dictionary["PasswordString2"] = localizationManager.GetString("PasswordsMustBeTheSame");
			}
			else if (!string.IsNullOrEmpty(base.Instance.PasswordString2))
			{
				// When both passwords match and are non-empty, PasswordString2 is still listed,
				// but with a null value instead of a message. Add cannot collide here, because the
				// empty check above adds that key only for an empty field.
				dictionary.Add("PasswordString2", null);
			}
		}
		if ((propertyName == null || propertyName == "Username") && string.IsNullOrWhiteSpace(base.Instance.Username))
		{
			dictionary.Add("Username", localizationManager.GetString("FieldMustNotBeEmpty"));
		}
		return FromResult(dictionary);
	}

	protected override Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(CancellationToken token)
	{
		// Passing null as the property name runs every rule in one pass.
		return ValidateInternalAsync(null, token);
	}
}

/*
 * Checks the reset-request form's email address against the regex shared with LoginValidator and
 * returns a map from property name to a localized error. A null property name or "Email" runs the
 * check, and any other name yields an empty map. Validation stays off until the metadata contains
 * IsNeedToValidate.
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

namespace QuaveRix.Views.ResetPassword;

public class RequestMailValidator : ValidatorBase<RequestMailViewModel>
{
	private readonly ILocalizationManager localizationManager;

	private readonly Regex emailValidationRegex = LoginValidator.EmailValidationRegex;

	public RequestMailValidator(ILocalizationManager localizationManager)
	{
		this.localizationManager = localizationManager;
	}

	protected override Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(string propertyName, CancellationToken token)
	{
		// Without IsNeedToValidate the empty result comes back, so an untouched address is not
		// flagged.
		if (!base.Context.ValidationMetadata.Contains(ValidationConstants.IsNeedToValidate))
		{
			return ValidatorBase.EmptyResult;
		}
		Dictionary<string, IEnumerable> dictionary = new Dictionary<string, IEnumerable>();
		if (propertyName == null || propertyName == "Email")
		{
			string email = base.Instance.Email;
			// Blank input fails before the regex runs, so IsMatch never receives null.
			if (string.IsNullOrWhiteSpace(email) || !emailValidationRegex.IsMatch(email))
			{
				dictionary.Add("Email", localizationManager.GetString("ProvideCorrectEmailAddress"));
			}
		}
		return FromResult(dictionary);
	}

	protected override Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(CancellationToken token)
	{
		// A null property name validates every rule.
		return ValidateInternalAsync(null, token);
	}
}

/*
 * Validates the new-password form, where Password and ConfirmPassword must both be non-empty and
 * equal. It returns a map from property name to a localized message. A null property name checks
 * all fields, and any other name checks only the related rules, so editing either field re-runs
 * the equality check. No errors are produced until IsNeedToValidate appears in the validation
 * metadata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuaveRix.Services;
using MugenMvvmToolkit.Infrastructure.Validation;
using MugenMvvmToolkit.Models;

namespace QuaveRix.Views.ResetPassword;

public class SetNewPasswordValidator : ValidatorBase<SetNewPasswordViewModel>
{
	private readonly ILocalizationManager localizationManager;

	public SetNewPasswordValidator(ILocalizationManager localizationManager)
	{
		this.localizationManager = localizationManager;
	}

	protected override Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(string propertyName, CancellationToken token)
	{
		// Returns the empty result until the submit command has put IsNeedToValidate into the
		// metadata.
		if (!base.Context.ValidationMetadata.Contains(ValidationConstants.IsNeedToValidate))
		{
			return ValidatorBase.EmptyResult;
		}
		Dictionary<string, IEnumerable> dictionary = new Dictionary<string, IEnumerable>();
		if ((propertyName == null || propertyName == "Password") && string.IsNullOrEmpty(base.Instance.Password))
		{
			dictionary.Add("Password", localizationManager.GetString("EnterPassword"));
		}
		if ((propertyName == null || propertyName == "ConfirmPassword") && string.IsNullOrEmpty(base.Instance.ConfirmPassword))
		{
			dictionary.Add("ConfirmPassword", localizationManager.GetString("EnterPassword"));
		}
		if (propertyName == null || propertyName == "Password" || propertyName == "ConfirmPassword")
		{
			if (base.Instance.Password != base.Instance.ConfirmPassword)
			{
				// The mismatch message replaces an EnterPassword message for ConfirmPassword.
				// Password "x" with an empty confirmation reports only PasswordsMustBeTheSame for
				// that field.
				dictionary["ConfirmPassword"] = localizationManager.GetString("PasswordsMustBeTheSame");
			}
			else if (!string.IsNullOrEmpty(base.Instance.ConfirmPassword))
			{
				// Matching non-empty values still add a ConfirmPassword entry, holding null rather
				// than a message. The key cannot already exist, because it is added above only for
				// an empty value.
				dictionary.Add("ConfirmPassword", null);
			}
		}
		return FromResult(dictionary);
	}

	protected override Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(CancellationToken token)
	{
		return ValidateInternalAsync(null, token);
	}
}

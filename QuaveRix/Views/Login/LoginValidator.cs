/*
 * Checks the login view model's Email and PasswordString and returns a map from property name to a
 * localized error message. The whole-object overload passes a null property name, and that case
 * calls the method again once per field and merges the results. A field that is still empty is
 * skipped unless the validation context holds the IsNeedToValidate flag. So an untouched form
 * shows no errors, and blank fields are only reported once that flag is set.
 */
using QuaveRix.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MugenMvvmToolkit;
using MugenMvvmToolkit.Infrastructure.Validation;

namespace QuaveRix.Views.Login
{
    public class LoginValidator : ValidatorBase<LoginViewModel>
    {
        internal static readonly Regex EmailValidationRegex = new Regex(
            "^[a-zA-Z0-9_.+-]+@[a-zA-Z0-9-]+\\.[a-zA-Z0-9-.]+$", 
            RegexOptions.Compiled);

        private readonly ILocalizationManager localizationManager;

        public LoginValidator(ILocalizationManager localizationManager)
        {
            this.localizationManager = localizationManager;
        }

        protected override async Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(string propertyName, CancellationToken token)
        {
            // This is null when there is no Context, and the "== true" checks below then treat it
            // as false.
            bool? forceValidation = Context?.ValidationMetadata.Contains(ValidationConstants.IsNeedToValidate);
            
            var result = new Dictionary<string, IEnumerable>();
            // A null name means validate everything, so each field goes back through this method
            // under its own name.
            if (propertyName is null)
            {
                if (!string.IsNullOrEmpty(Instance.Email) || forceValidation == true)
                    result.AddRange(await ValidateInternalAsync(nameof(Instance.Email), token));
                
                if (!string.IsNullOrEmpty(Instance.PasswordString) || forceValidation == true)
                    result.AddRange(await ValidateInternalAsync(nameof(Instance.PasswordString), token));
                
                return result;
            }

            if (propertyName == nameof(LoginViewModel.Email))
            {
                var mail = Instance.Email;
                // A whitespace-only address is rejected here before the regex runs.
                if (string.IsNullOrWhiteSpace(mail) || !EmailValidationRegex.IsMatch(mail))
                {
                    result.Add(propertyName, localizationManager.GetString("ProvideCorrectEmailAddress"));
                }
            }
            
            if (propertyName == nameof(LoginViewModel.PasswordString))
            {
                // Only null or empty fails, so a password made of spaces passes.
                if (string.IsNullOrEmpty(Instance.PasswordString))
                {
                    result.Add(
                        propertyName, 
                        localizationManager.GetString("EnterPassword")
                    );
                }
            }

            return result;
        }

        protected override Task<IDictionary<string, IEnumerable>> ValidateInternalAsync(CancellationToken token) 
            => ValidateInternalAsync(null, token);
    }
}

/*
 * Defines IsNeedToValidate, a string-typed key for data contexts used in validation.
 */
using MugenMvvmToolkit.Models;

namespace QuaveRix.Services;

public static class ValidationConstants
{
    public static readonly DataConstant<string> IsNeedToValidate = DataConstant.Create<string>(() => IsNeedToValidate, true);
}

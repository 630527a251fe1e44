namespace QuaveRix.Services.Impl;

/// <summary>
/// Error codes sent by the account server as integers. Unknown is the default value.
/// </summary>
public enum ErrorCodes
{
    Unknown = 0,
    Validation = 1,
    EmailIsNotConfirmed = 2
}

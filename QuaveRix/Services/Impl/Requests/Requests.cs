namespace QuaveRix.Services.Impl.Requests;

// Properties are declared get-only because init accessors need a type that net48 lacks.

public record LoginRequest(string Email, string Password)
{
    public string Email { get; } = Email;
    public string Password { get; } = Password;
}

public record RegistrationRequest(string Email, string Username, string Password)
{
    public string Email { get; } = Email;
    public string Username { get; } = Username;
    public string Password { get; } = Password;
}

public record ConfirmationRequest(string Email, string Code)
{
    public string Email { get; } = Email;
    public string Code { get; } = Code;
}

public record PasswordResetRequest(string Email)
{
    public string Email { get; } = Email;
}

public record SetNewPasswordRequest(string Email, string Code, string Password)
{
    public string Email { get; } = Email;
    public string Code { get; } = Code;
    public string Password { get; } = Password;
}

/*
 * Holds a request outcome: a success flag, error details and an optional payload.
 */
namespace QuaveRix.Services.Impl;

public record RequestResult
{
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Derived from IsSuccess, so the two never disagree.
    /// </summary>
    public bool IsFailed => !IsSuccess;

    public string? ErrorString { get; set; }

    public ErrorCodes ErrorCode { get; set; }

    public string? Payload { get; set; }

    /// <summary>
    /// Sets only IsSuccess, and every other property keeps its default.
    /// </summary>
    public static RequestResult SuccessResult()
        => new() { IsSuccess = true };
}

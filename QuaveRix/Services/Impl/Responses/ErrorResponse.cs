/*
 * Models an error response body, including an application error code.
 */
using System.Collections.Generic;

namespace QuaveRix.Services.Impl.Responses;

internal record ErrorResponse
{
    public string? Type { get; set; }

    public string? Title { get; set; }

    public int Status { get; set; }

    public ErrorCodes ErrorCode { get; set; }

    /// <summary>
    /// Maps each key to several messages and may be null.
    /// </summary>
    public Dictionary<string, string[]>? Errors { get; set; }
}

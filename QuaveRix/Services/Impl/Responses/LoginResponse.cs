namespace QuaveRix.Services.Impl.Responses;

internal record LoginResponse
{
    public string? Token { get; set; }
}

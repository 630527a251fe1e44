/*
 * Calls the authentication HTTP API. Each call posts a JSON request to a path under
 * QuaveRixApp.AuthenticationHost and turns the response into a RequestResult, mapping failures to
 * localized messages. Login and token validation store the returned token through SetAuthToken.
 * SetAuthToken also reads the username from the token's claims and sets the Bearer header on the
 * shared HttpClient, so later requests and GetAuthorizationHeader carry it. GetOwnedGames returns
 * a fixed list after a delay instead of calling the server.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuaveRix.Extensions;
using QuaveRix.Models;
using QuaveRix.Services.Impl.Requests;
using QuaveRix.Services.Impl.Responses;

namespace QuaveRix.Services.Impl;

public class AuthenticationService:IAuthenticationService
{
    private readonly ILocalizationManager localizationManager;
    /// <summary>
    /// The client's default Authorization header holds the current session token for every request
    /// sent through it.
    /// </summary>
    private readonly HttpClient client = new ();

    public AuthenticationService(ILocalizationManager localizationManager)
    {
        this.localizationManager = localizationManager;
        client.BaseAddress = new Uri(QuaveRixApp.AuthenticationHost);
    }
    
    public async Task<RequestResult> Login(string email, string password)
    {
        HttpResponseMessage response = await client.PostAsJsonAsync("/authentication/login", new LoginRequest(email, password));
        if (response.IsSuccessStatusCode)
        {
            LoginResponse? authResponse = await response.Content.ReadFromJsonAsync<LoginResponse>();
            // A success response with an empty body or no token passes null here. That clears
            // AuthToken while the result still reports success.
            SetAuthToken(authResponse?.Token);
            return new RequestResult
            {
                Payload = authResponse?.Token,
                IsSuccess = true
            };
        }
        return await CreateErrorResult(response);
    }

    public async Task<RequestResult> Register(string email, string username, string password)
    {
        HttpResponseMessage response = await client.PostAsJsonAsync("/authentication/register", new RegistrationRequest(email, username, password));
        if (response.IsSuccessStatusCode)
        {
            return RequestResult.SuccessResult();
        }
        return await CreateErrorResult(response);
    }

    public Task<OwnedGameInfo[]> GetOwnedGames()
    {
        return Task.Run(async () =>
        {
            // Waits three seconds on a thread-pool task, then returns one hard-coded game.
            await Task.Delay(TimeSpan.FromSeconds(3));
            return new OwnedGameInfo[]
            {
                new()
                {
                    Title = "Terminator: Dark Fate - Defiance",
                    Genre = Genre.Strategy,
                    ImageUrl = "https://cdn.akamai.steamstatic.com/steam/apps/1839950/header.jpg?t=1686670891",
                    ForumUrl = "http://www.studio.example/new/index.php/ru/",
                    StoreUrl = "http://www.studio.example/new/index.php/ru/"
                }
            };
        });
    }

    public async Task<string?> ValidateToken(string token)
    {
        // The token being checked goes in this request's own Authorization header, which takes the
        // place of the client default. On success, the body read as a JSON string becomes the new
        // session token.
        HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, "/authentication/validate");
        HttpResponseMessage response;
        try
        {
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            response = await client.SendAsync(requestMessage);
            if (response.IsSuccessStatusCode)
            {
                string? newToken = await response.Content.ReadFromJsonAsync<string>();
                SetAuthToken(newToken);
                return newToken;
            }
            // A non-success status returns null and leaves the stored token as it was; exceptions
            // from SendAsync pass through to the caller.
            return null;
        }
        finally
        {
            // The request is disposed on every path, including when SendAsync throws.
            requestMessage?.Dispose();
        }
    }

    public async Task<RequestResult> ConfirmEmail(string email, string code)
    {
        HttpResponseMessage response = await client.PostAsJsonAsync("/authentication/confirm", new ConfirmationRequest(email, code));
        if (response.IsSuccessStatusCode)
        {
            return RequestResult.SuccessResult();
        }
        return await CreateErrorResult(response);
    }

    public async Task<RequestResult> GenerateResetPasswordToken(string email)
    {
        HttpResponseMessage response = await client.PostAsJsonAsync("/authentication/reset_password", new PasswordResetRequest(email));
        if (response.IsSuccessStatusCode)
        {
            return RequestResult.SuccessResult();
        }
        return await CreateErrorResult(response);
    }

    public async Task<RequestResult> SetNewPassword(string email, string code, string password)
    {
        HttpResponseMessage response = await client.PostAsJsonAsync("/authentication/set_new_password", new SetNewPasswordRequest(email, code, password));
        if (response.IsSuccessStatusCode)
        {
            return RequestResult.SuccessResult();
        }
        return await CreateErrorResult(response);
    }

    public Task<AuthenticationHeaderValue?> GetAuthorizationHeader()
    {
        return Task.FromResult(client.DefaultRequestHeaders.Authorization);
    }

    public string? AuthToken { get; private set; }
    public string? Username { get; private set; }
    /// <summary>
    /// SetAuthToken only updates Username for a non-null token, so after Logout the last Username
    /// stays set.
    /// </summary>
    public Task Logout()
    {
        SetAuthToken(null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// If the error body deserializes to null, the result carries ErrorCodes.Unknown and no
    /// ErrorString; otherwise the overload below maps the parsed error.
    /// </summary>
    private async Task<RequestResult> CreateErrorResult(HttpResponseMessage response)
    {
        ErrorResponse? error = await response.Content.ReadFromJsonAsync<ErrorResponse>();
        if (error == null)
        {
            return new RequestResult
            {
                ErrorCode = ErrorCodes.Unknown,
                IsSuccess = false
            };
        }
        return await CreateErrorResult(error);
    }

    /// <summary>
    /// For a Validation error, each key in Errors is looked up as "Errors_" plus the key, and the
    /// lines are joined with newlines. For example, keys Email and Password give two lines, from
    /// "Errors_Email" and "Errors_Password". Any other code is looked up under the resource key
    /// derived from the enum value.
    /// </summary>
    private Task<RequestResult> CreateErrorResult(ErrorResponse error)
    {
        var result = new RequestResult
        {
            IsSuccess = false,
            ErrorString = error.ErrorCode switch
            {
                ErrorCodes.Validation => string.Join(Environment.NewLine, error.Errors
                    .Select(pair => localizationManager.GetString("Errors_" + pair.Key))),
                _ => localizationManager.GetString(error.ErrorCode.EnumToResourceKey())
            },
            ErrorCode = error.ErrorCode
        };
        return Task.FromResult(result);
    }

    private void SetAuthToken(string? token)
    {
        AuthToken = token;
        if (token != null)
        {
            // ReadJwtToken parses the token without validating its signature and throws on a
            // malformed token. Username becomes null when the standard name claim is absent.
            var tokenClaims = new JwtSecurityTokenHandler().ReadJwtToken(token).Claims?.ToArray();
            Username = tokenClaims?.FirstOrDefault(claim => claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value;
        }

        // The header is replaced on every call, even with a null token, which leaves a Bearer
        // scheme with no parameter.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
    }
}

/*
 * Contract for account operations: login, registration, logout, email confirmation, password reset
 * and token validation, most of them returning a RequestResult. It also exposes the current token
 * and username, lists owned games, and builds an HTTP authorization header for other requests.
 */
using System.Net.Http.Headers;
using System.Threading.Tasks;
using QuaveRix.Models;
using QuaveRix.Services.Impl;

namespace QuaveRix.Services
{
    public interface IAuthenticationService
    {
        string AuthToken { get; }
        string Username { get; }
        Task<RequestResult> Login(string email, string password);
        Task<RequestResult> Register(string email, string username, string password);
        Task Logout();
        Task<OwnedGameInfo[]> GetOwnedGames();
        Task<string> ValidateToken(string token);
        Task<RequestResult> ConfirmEmail(string email, string code);
        Task<RequestResult> GenerateResetPasswordToken(string email);
        Task<RequestResult> SetNewPassword(string email, string code, string password);
        Task<AuthenticationHeaderValue> GetAuthorizationHeader();
    }
}

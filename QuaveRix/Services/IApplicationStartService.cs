/*
 * Contract for the application's startup flow: update check, start, login with optional
 * credentials, registration and the main view.
 */
using System.Threading.Tasks;

namespace QuaveRix.Services
{
    public interface IApplicationStartService
    {
        Task CheckForUpdates();
        Task Start();
        Task StartLogin(string username = null, string password = null);
        Task StartRegistration();
        Task StartMain();
    }
}

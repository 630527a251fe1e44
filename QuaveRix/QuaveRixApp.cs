using System.Configuration;

namespace QuaveRix
{
    /// <summary>
    /// Launch options from the command line and the server addresses from App.config's
    /// appSettings; all of them may be set directly.
    /// </summary>
    public static class QuaveRixApp
    {
        public static bool Autostart { get; set; }

        public static string? ClientArgs { get; set; }

        public static string AuthenticationHost { get; set; } = ConfigurationManager.AppSettings[nameof(AuthenticationHost)];

        public static string DistributionHost { get; set; } = ConfigurationManager.AppSettings[nameof(DistributionHost)];

        public static string LauncherUpdateHost { get; set; } = ConfigurationManager.AppSettings[nameof(LauncherUpdateHost)];
    }
}

/*
 * String key names for values in the store service, such as AuthToken.
 */
namespace QuaveRix.Services;

public static class StoreKeys
{
    public static readonly string AuthToken = "AuthToken";
    public static readonly string InstallLocation = "InstallLocation";
}

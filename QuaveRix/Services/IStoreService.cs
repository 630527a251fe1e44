namespace QuaveRix.Services
{
    /// <summary>
    /// Keeps string values by key; protected values are encrypted for the current user.
    /// </summary>
    public interface IStoreService
    {
        string GetValue(string key, bool isProtected = false);
        void SetValue(string key, string value, bool protect = false);
        void RemoveKey(string key);
    }
}

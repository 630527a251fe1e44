namespace QuaveRix.Models
{
    /// <summary>
    /// Tabs of the main window; Store is the default.
    /// </summary>
    public enum ExistTabs
    {
        Store, MyGames
    }
}

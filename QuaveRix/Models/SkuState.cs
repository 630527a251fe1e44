namespace QuaveRix.Models
{
    /// <summary>
    /// NotInstalled comes first, so it is the default value.
    /// </summary>
    public enum SkuState
    {
        NotInstalled, NeedUpdate, Ready
    }
}

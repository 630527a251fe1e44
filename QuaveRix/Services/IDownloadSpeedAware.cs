namespace QuaveRix.Services
{
    /// <summary>
    /// Allows to pass it into a download service and track statistic
    /// </summary>
    public interface IDownloadSpeedAware
    {
        /// <summary>
        /// Total download speed in bytes per second.
        /// </summary>
        long DownloadSpeedInBytesPerSecond { get; set; }
    }
}

namespace QuaveRix.Services
{
    /// <summary>
    /// Allows to pass it into a download service and track statistic
    /// </summary>
    public interface IDownloadedBytesAware
    {
        /// <summary>
        /// Total amount of bytes downloaded.
        /// </summary>
        long BytesDownloaded { get; set; }
    }
}

using System;

namespace QuaveRix.Services
{
    /// <summary>
    /// Allows to pass it into a download service and track statistic
    /// </summary>
    public interface IDownloadStatusAware : IDownloadedBytesAware, IDownloadSpeedAware
    {
        Status CurrentStatus { get; set; }

        /// <summary>
        /// Each member is a single bit, so statuses can combine. For example, Verifying | Failed is
        /// 4 | 8 = 12.
        /// </summary>
        [Flags]
        enum Status
        {
            None = 0,
            InQueue = 1 << 0,
            Downloading = 1 << 1,
            Verifying = 1 << 2,
            Failed = 1 << 3
        }
    }
}

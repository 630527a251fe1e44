using QuaveRix.Models;
using System.Threading;
using System.Threading.Tasks;

namespace QuaveRix.Services
{
    /// <summary>
    /// retriesCount defaults to zero. Byte count, speed and status are reported through
    /// statusAware.
    /// </summary>
    public interface IDownloadService
    {
        /// <summary>
        /// Downloads specified items into a destination within specified attempts
        /// </summary>
        /// <returns>true if download is successful; otherwise, false</returns>
        Task<bool> DownloadItems(SkuItem[] items, string destination, IDownloadStatusAware statusAware, int retriesCount = 0, CancellationToken token = default);
    }
}

using System.Threading.Tasks;
using QuaveRix.Models;

namespace QuaveRix.Services
{
    public interface IUpdateChecker
    {
        /// <summary>
        /// The launcher's latest package as the update server describes it.
        /// </summary>
        Task<SkuInfo?> GetLatestVersionInfo();
    }
}

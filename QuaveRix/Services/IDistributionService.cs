/*
 * Contract for getting SKU information by SKU id, and for reading or storing it for an install
 * location.
 */
using QuaveRix.Models;
using System.Threading.Tasks;

namespace QuaveRix.Services
{
    public interface IDistributionService
    {
        Task<SkuInfo> GetSkuInfo(string skuId);
        Task<SkuInfo> GetLocalSkuInfo(string installLocation);
        Task SetLocalSkuInfo(string skuId, string installLocation, SkuInfo sku);
    }
}

using System.Threading.Tasks;

namespace QuaveRix.Services
{
    /// <summary>
    /// Install folders by SKU id.
    /// </summary>
    public interface IRegistryService
    {
        Task<string?> GetInstallLocation(string skuId);
        void SetInstallLocation(string skuId, string installLocation);
    }
}

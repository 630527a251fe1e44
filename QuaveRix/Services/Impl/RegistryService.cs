/*
 * Reads and writes the "InstallLocation" value for a SKU under Software\SybeRa\<skuId> in the
 * current user's registry hive. Both methods open the key writable or create it, so even a read
 * leaves an empty key behind. A missing value reads as null, and the read is synchronous and
 * wrapped in a completed task.
 */
using Microsoft.Win32;
using System.IO;
using System.Threading.Tasks;

namespace QuaveRix.Services.Impl
{
    public class RegistryService : IRegistryService
    {
        private readonly string RegistryFolder = Path.Combine("Software", "SybeRa");

        public Task<string?> GetInstallLocation(string skuId)
        {
            var registryLocation = Path.Combine(RegistryFolder, skuId);
            var rk = Registry.CurrentUser;
            using var key = rk.OpenSubKey(registryLocation, true) ?? rk.CreateSubKey(registryLocation);
            var gameInstallLocation = (string?)key.GetValue("InstallLocation");
            return Task.FromResult(gameInstallLocation);
        }

        public void SetInstallLocation(string skuId, string installLocation)
        {
            var registryLocation = Path.Combine(RegistryFolder, skuId);
            var rk = Registry.CurrentUser;
            using var key = rk.OpenSubKey(registryLocation, true) ?? rk.CreateSubKey(registryLocation);
            key.SetValue("InstallLocation", installLocation);
        }
    }
}

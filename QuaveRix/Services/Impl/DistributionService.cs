/*
 * Fetches product (SKU) information from the distribution host with the user's authorization
 * header, and reads or writes a local copy of it as productInfo.json inside an install folder.
 * Remote lookups return null on an unsuccessful status code. Local reads return null when the
 * folder or file is missing. Writes are skipped when the folder does not exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using QuaveRix.Extensions;
using QuaveRix.Models;
using Newtonsoft.Json;

namespace QuaveRix.Services.Impl;

public class DistributionService : IDistributionService
{
    private readonly IAuthenticationService authenticationService;
    private readonly HttpClient client = new();

    private const string SkuInfoFileName = "productInfo.json";
    
    public DistributionService(IAuthenticationService authenticationService)
    {
        this.authenticationService = authenticationService;
        client.BaseAddress = new Uri(QuaveRixApp.DistributionHost);
    }

    /// <summary>
    /// Only an unsuccessful status code gives null; network errors and invalid JSON propagate to
    /// the caller.
    /// </summary>
    public async Task<SkuInfo> GetSkuInfo(string skuId)
    {
        using var requestMessage = new HttpRequestMessage(HttpMethod.Get, "/distribution/info/" + skuId);

        requestMessage.Headers.Authorization = await authenticationService.GetAuthorizationHeader();

        var response = await client.SendAsync(requestMessage);

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        // Deserialized with Newtonsoft through the HttpClientExtensions helper.
        return await response.Content.ReadFromJsonAsync<SkuInfo>();
    }

    /// <summary>
    /// Contains no await, so it runs synchronously; malformed JSON throws from DeserializeObject.
    /// </summary>
    public async Task<SkuInfo> GetLocalSkuInfo(string installLocation)
    {
        if (!Directory.Exists(installLocation))
        {
            return null;
        }

        var productInfoPath = Path.Combine(installLocation, SkuInfoFileName);
        if (!File.Exists(productInfoPath))
        {
            return null;
        }

        var content = File.ReadAllText(productInfoPath, Encoding.UTF8);
        return JsonConvert.DeserializeObject<SkuInfo>(content);
    }

    public async Task SetLocalSkuInfo(string skuId, string installLocation, SkuInfo sku)
    {
        if (!Directory.Exists(installLocation))
        {
            return;
        }
        
        var productInfoPath = Path.Combine(installLocation, SkuInfoFileName);
        var localSku = new SkuInfo
        {
            Id = skuId,
            Items = sku.Items.Select(item => item with { Source = null }).ToArray(),
            Version = sku.Version,
            Name = sku.Name
        };
        // Opens with append false, so an existing file is replaced rather than extended.
        using var fileStream = new StreamWriter(productInfoPath, false);
        var content = JsonConvert.SerializeObject(localSku, Formatting.Indented);
        await fileStream.WriteAsync(content);
    }
}

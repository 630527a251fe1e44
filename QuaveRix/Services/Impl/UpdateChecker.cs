/*
 * Checks for launcher updates over HTTP and downloads files. GetLatestVersionInfo reads
 * version_info.json from the launcher update host as a SkuInfo, logging failures before rethrowing
 * them. Download saves a URL's body into a new temp file and reports success and the path as a
 * tuple, swallowing failures.
 */
using QuaveRix.Models;
using Easy.Logger.Interfaces;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace QuaveRix.Services.Impl;

public class UpdateChecker : IUpdateChecker
{
    private readonly IEasyLogger logger;

    public UpdateChecker(ILogService logService)
    {
        logger = logService.GetLogger<UpdateChecker>();
    }

    public async Task<SkuInfo?> GetLatestVersionInfo()
    {
        try
        {
            logger.Debug("retrieving last version info");
            using var client = new HttpClient
            {
                BaseAddress = new Uri(QuaveRixApp.LauncherUpdateHost)
            };
            // The leading slash makes this an absolute path, so any path in the base address is
            // replaced and only its scheme and host are used.
            var updateInfo = await client.GetFromJsonAsync<SkuInfo>("/launcher/version_info.json");
            logger.Debug("latest version is " + updateInfo?.Version);
            return updateInfo;
        }
        catch (Exception e)
        {
            logger.Error(e);
            throw;
        }
    }

    public async Task<(bool, string)> Download(string url)
    {
        // This check sits outside the try, so a null URL throws to the caller instead of becoming
        // a failed tuple.
        url = url ?? throw new ArgumentNullException(nameof(url));
        try
        {
            using HttpClient client = new();
            using var response = await client.GetAsync(url);
            // An error status is a failed download, not a file.
            response.EnsureSuccessStatusCode();
            // GetTempFileName creates an empty file, which FileMode.Create then overwrites.
            // Deleting the file is left to the caller.
            var destination = Path.GetTempFileName();
            using (var fs = new FileStream(destination, FileMode.Create))
            {
                await response.Content.CopyToAsync(fs);
            }
            return (true, destination);
        }
        catch (Exception e)
        {
            // Any failure, including a non-success status, gives (false, "").
            Console.WriteLine(e);
            return (false, string.Empty);
        }
    }
}

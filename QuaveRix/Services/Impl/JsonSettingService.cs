/*
 * Keeps settings as string keys mapped to UTF-8 byte arrays in settings.json under local
 * application data, which Newtonsoft writes as base64 strings. The constructor loads the whole
 * file once. Every change rewrites the whole file from the in-memory dictionary. Values can be
 * stored and read through the Protect and Unprotect byte extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Easy.Logger.Interfaces;
using Newtonsoft.Json;

namespace QuaveRix.Services.Impl;

public class JsonSettingService : IStoreService
{
    private static readonly string SettingsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SybeRa", "QuaveRix");
    private readonly IEasyLogger logger;
    private readonly string settingsFilePath = Path.Combine(SettingsFolderPath, "settings.json");

    /// <summary>
    /// These defaults survive only when loading fails; a successful load replaces the whole
    /// dictionary, the Version entry included.
    /// </summary>
    private readonly Dictionary<string, byte[]> settings = new()
    {
        { "Version", Encoding.UTF8.GetBytes(Assembly.GetExecutingAssembly().GetName().Version.ToString()) }
    };

    public JsonSettingService(ILogService logService)
    {
        logger = logService.GetLogger<JsonSettingService>();

        if (!Directory.Exists(SettingsFolderPath))
        {
            logger.Debug("creating settings folder");
            Directory.CreateDirectory(SettingsFolderPath);
        }

        if (!File.Exists(settingsFilePath))
        {
            logger.Debug("creating settings file");
        }

        try
        {
            // A missing or unreadable file throws here and is logged, leaving the defaults in
            // place; a file containing only null gives an empty dictionary.
            settings = JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(File.ReadAllText(settingsFilePath)) ?? new Dictionary<string, byte[]>();
        }
        catch (Exception e)
        {
            logger.Error("failed to load settings", e);
        }
    }

    /// <summary>
    /// Returns null for a missing key in either mode, or when any decoding step throws.
    /// </summary>
    public string GetValue(string key, bool isProtected = false)
    {
        try
        {
            if (settings.TryGetValue(key, out var bytes) && isProtected)
            {
                var unprotect = bytes.Unprotect();
                return unprotect == null ? null : Encoding.UTF8.GetString(unprotect);
            }

            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }
        catch (Exception e)
        {
            logger.Error($"Failed to get value [{key}]", e);
        }

        return null;
    }

    public void SetValue(string key, string value, bool protect = false)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        // A value stored with protect true must be read with isProtected true, since it holds
        // whatever Protect returns rather than the plain UTF-8 bytes.
        settings[key] = protect ? bytes.Protect() : bytes;
        
        // A null value has already thrown at GetBytes before the dictionary or the file changes.
        File.WriteAllText(settingsFilePath, JsonConvert.SerializeObject(settings));
    }

    public void RemoveKey(string key)
    {
        settings.Remove(key);
        
        // The file is rewritten even when the key was absent and nothing was removed.
        File.WriteAllText(settingsFilePath, JsonConvert.SerializeObject(settings));
    }
}

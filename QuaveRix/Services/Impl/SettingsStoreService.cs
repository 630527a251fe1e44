/*
 * Keeps string values in the application settings, encrypted with Windows DPAPI for the current
 * user. SettingsList records which keys have been added. GetValue returns null for an unknown key,
 * a value that is not a byte array, or a failed decryption. SetValue registers a new key, stores
 * the encrypted bytes and saves. RemoveKey drops the key from both the list and the settings
 * properties, then saves and reloads.
 */
using QuaveRix.Properties;
using System;
using System.Configuration;
using System.Linq;
using System.Text;

namespace QuaveRix.Services.Impl
{
    public class SettingsStoreService : IStoreService
    {
        public string GetValue(string key, bool isProtected = true)
        {
            try
            {
                var settings = Settings.Default.SettingsList;
                // A key missing from the list is treated as absent, before any indexer access.
                if (settings is null || !settings.Contains(key))
                {
                    return null;
                }

                var encryptedData = Settings.Default[key] as byte[];

                if (encryptedData is null)
                {
                    return null;
                }

                // Unprotect returns null when decryption fails, and that case maps to a null
                // result.
                var decryptedData = encryptedData.Unprotect();
                return decryptedData is null ? null : Encoding.UTF8.GetString(decryptedData);
            }
            catch (SettingsPropertyNotFoundException)
            {
                return null;
            }
        }

        public void SetValue(string key, string value, bool isProtected = true)
        {
            var settings = Settings.Default.SettingsList;
            if (settings is null)
            {
                settings = new System.Collections.Specialized.StringCollection();
            }

            // A key is registered only once; repeat saves of an existing key just overwrite its
            // bytes.
            if (!settings.Contains(key))
            {
                Settings.Default.AddSettingsProperty(key, settings);
            }
            // If encryption fails, Protect returns null, which is stored and later read back as
            // null.
            var encryptedData = Encoding.UTF8.GetBytes(value).Protect();
            Settings.Default[key] = encryptedData;
            Settings.Default.Save();
        }

        public void RemoveKey(string key)
        {
            var settings = Settings.Default.SettingsList;

            if (settings is not null)
            {
                if (settings.Contains(key))
                {
                    // The list is written back before the property is removed, so the saved state
                    // no longer names the key.
                    settings.Remove(key);
                    Settings.Default.SettingsList = settings;
                    Settings.Default.Properties.Remove(key);
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }
            }
        }
    }

    public static class SettingsExtensions
    {
        /// <summary>
        /// Protect and Unprotect must use the same entropy; any change makes values already stored
        /// undecryptable.
        /// </summary>
        private static readonly byte[] AdditionalEntropy = { 0, 0, 0, 0, 0 };

        /// <summary>
        /// On a CryptographicException, this writes the error to the console and returns null; it
        /// does not throw.
        /// </summary>
        internal static byte[] Protect(this byte[] data)
        {
            try
            {
                // Encrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted
                //  only by the same current user.
                return System.Security.Cryptography.ProtectedData.Protect(data, AdditionalEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Console.WriteLine("Data was not encrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// On a CryptographicException, this logs to the console and returns null, so callers see a
        /// missing value.
        /// </summary>
        internal static byte[] Unprotect(this byte[] data)
        {
            try
            {
                //Decrypt the data using DataProtectionScope.CurrentUser.
                return System.Security.Cryptography.ProtectedData.Unprotect(data, AdditionalEntropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Console.WriteLine("Data was not decrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

    }
}

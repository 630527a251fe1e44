using System.Collections.Specialized;
using System.Configuration;

namespace QuaveRix.Properties
{
    /// <summary>
    /// User settings. Besides SettingsList, every key named in SettingsList is a byte[] setting
    /// added at run time.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        private Settings()
        {
            // Keys saved by an earlier run become properties again; Reload then loads their values.
            if (SettingsList is { } keys)
            {
                foreach (string key in keys)
                {
                    AddProperty(key);
                }

                Reload();
            }
        }

        [UserScopedSetting]
        public StringCollection SettingsList
        {
            get => (StringCollection)this[nameof(SettingsList)];
            set => this[nameof(SettingsList)] = value;
        }

        public void AddSettingsProperty(string key, StringCollection list)
        {
            AddProperty(key);
            list.Add(key);
            SettingsList = list;
            Save();
        }

        private void AddProperty(string key)
        {
            if (Properties[key] != null)
            {
                return;
            }

            var property = new SettingsProperty(key)
            {
                PropertyType = typeof(byte[]),
                Provider = Providers["LocalFileSettingsProvider"],
                SerializeAs = SettingsSerializeAs.Xml
            };
            property.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            Properties.Add(property);
        }
    }
}

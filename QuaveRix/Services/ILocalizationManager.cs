/*
 * Contract for switching the culture, adding ResourceManager sources, and looking up strings by
 * key with parameters.
 */
using System.Globalization;
using System.Resources;

namespace QuaveRix.Services
{
    public interface ILocalizationManager
    {
        void SetCulture(CultureInfo cultureInfo);
        string GetString(string key, params object[] parameters);
        void AddResources(ResourceManager resourceManager);
    }
}

using QuaveRix.Services;

namespace QuaveRix.Extensions
{
    public static class SizeExtensions
    {
        private static readonly string[] SizeKindKeys = { "Bytes", "KiloBytes", "MegaBytes", "GigaBytes", "TeraBytes" };

        /// <summary>
        /// A byte count in the largest unit that keeps it at 1 or more, with up to two decimals
        /// and the localized unit, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string BytesToKindString(this ulong bytes, ILocalizationManager localizationManager)
        {
            double value = bytes;
            var i = 0;
            while (value >= 1024 && i < SizeKindKeys.Length - 1)
            {
                value /= 1024;
                i++;
            }

            return $"{value:0.##} {localizationManager.GetString(SizeKindKeys[i])}";
        }
    }
}

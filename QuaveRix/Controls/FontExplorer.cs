/*
 * A XAML markup extension that returns a FontFamily bundled in the application's Fonts folder,
 * chosen by Key, and falls back to the default TextBlock font family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace QuaveRix.Controls
{
    public class FontExplorer : MarkupExtension
    {
        private static readonly Dictionary<string, FontFamily> CachedFonts;

        public string Key { get; set; }

        static FontExplorer()
        {
            CachedFonts = new Dictionary<string, FontFamily>();
            // Each family is keyed by its first family name. A duplicate name makes Add throw
            // inside the type initializer.
            foreach (FontFamily fontFamily in Fonts.GetFontFamilies(new Uri("pack://application:,,,/Fonts/")))
            {
                CachedFonts.Add(fontFamily.FamilyNames.First().Value, fontFamily);
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return ReadFont();
        }

        private object ReadFont()
        {
            // Lookup is case-sensitive, and a blank, missing or unknown Key yields the default.
            if (!string.IsNullOrWhiteSpace(Key) && CachedFonts.TryGetValue(Key, out FontFamily font))
            {
                return font;
            }

            return TextBlock.FontFamilyProperty.DefaultMetadata.DefaultValue;
        }
    }
}

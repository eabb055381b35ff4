/*
 * Converts WPF colors, theme colors and percentages into the Rider model's RGBA, RGB and
 * light/dark colors, and RGBA colors into GDI colors. Theme colors are first looked up in an
 * override table that the static constructor fills once; a theme color without an override keeps
 * its own light and dark colors. Percentages get their light and dark colors from two separate
 * converters.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Common.Timeline.Framework.Interface.Theming;
using JetBrains.Common.UI.WPF.Theming;
using JetBrains.DotTrace.DataStructures.CallTree.TimelinePercentToColorConverterModels;
using JetBrains.Rider.Model;
using JetBrains.Common.Util.Units;
using Color = System.Windows.Media.Color;

namespace JetBrains.DotTrace.Ide.Rider.Helpers
{
    public static class ColorsConverter
    {
        /// <summary>
        /// Maps a theme color to the light/dark pair that replaces it; ToDualColor checks this
        /// table before it reads the theme color's own values.
        /// </summary>
        private static readonly Dictionary<DualThemeColor, DualColor> ourRiderColorOverrides;

        static ColorsConverter()
        {
            ourRiderColorOverrides = new Dictionary<DualThemeColor, DualColor>();
            // The light variant stays the theme's own light color, and only the dark variant is
            // replaced with a fixed opaque RGBA value.
            ourRiderColorOverrides.Add(TimelineThemeColor.SystemFrameForeground, new DualColor(TimelineThemeColor.SystemFrameForeground.LightColor.ToRgbaColor(), new RgbaColor(red: 125, green: 125, blue: 125, alpha: 255)));
        }

        [ContractAnnotation("null -> null; notnull -> notnull")]
        public static RgbaColor ToRgbaColor(this Color color)
        {
            return new RgbaColor(color.R, color.G, color.B, color.A);
        }
        
        [ContractAnnotation("null -> null; notnull -> notnull")]
        public static RgbColor ToRgbColor(this Color color)
        {
            return new RgbColor(color.R, color.G, color.B);
        }
        
        [ContractAnnotation("null -> null; notnull -> notnull")]
        public static DualColor ToDualColor(this DualThemeColor themeColor)
        {
            if (ourRiderColorOverrides.TryGetValue(themeColor, out var result))
            {
                return result;
            }
            return new DualColor(themeColor.LightColor.ToRgbaColor(), themeColor.DarkColor.ToRgbaColor());
        }

        [ContractAnnotation("null -> null; notnull -> notnull")]
        public static DualColor ToDualColor(this Percents percents)
        {
            return new DualColor(LightColorConverter.Convert(percents.Value).ToRgbaColor(),
                DarkColorConverter.Convert(percents.Value).ToRgbaColor()
            );
        }

        public static System.Drawing.Color ToGDIColor(this RgbaColor color)
        {
            // FromArgb takes alpha first, so the RGBA fields are reordered here.
            return System.Drawing.Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
        }
    }
}

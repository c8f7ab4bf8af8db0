/*
 * Loads five palette colors from an optional theme.json into static fields and offers helpers that
 * recolor other colors with them. Orange tones become the main or dark color, and cyan-to-blue
 * tones take the selection hue. Load must run before the helpers, because they read the static
 * colors.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace BribeZa.Visuals
{
    internal sealed class ThemePalette
    {
        public string Main { get; set; } = "#0DD92E";
        public string Light { get; set; } = "#33E659";
        public string Dark { get; set; } = "#057314";
        public string Outline { get; set; } = "#00400D";
        public string Selection { get; set; } = "#A040FF";

        internal static Color SelectionColor;
        internal static Color MainColor;
        internal static Color LightColor;
        internal static Color DarkColor;
        internal static Color OutlineColor;

        internal static void Load(string directory)
        {
            try
            {
                var path = Path.Combine(directory, "theme.json");
                // A missing file or a JSON null both fall back to the property defaults, and
                // properties absent from the JSON keep their initializer values.
                var data = File.Exists(path)
                    ? JsonConvert.DeserializeObject<ThemePalette>(File.ReadAllText(path)) ?? new ThemePalette()
                    : new ThemePalette();
                MainColor = Parse(data.Main);
                LightColor = Parse(data.Light);
                DarkColor = Parse(data.Dark);
                OutlineColor = Parse(data.Outline);
                SelectionColor = Parse(data.Selection);
            }
            catch (Exception e)
            {
                // Any failure, such as malformed JSON or a bad hex string thrown from Parse,
                // resets all five colors, so no color stays from a half-finished load.
                Plugin.Instance.Warn("Invalid theme palette; using defaults: " + e.Message);
                MainColor = new Color(0.05f, 0.85f, 0.18f);
                LightColor = new Color(0.20f, 0.90f, 0.35f);
                DarkColor = new Color(0.02f, 0.45f, 0.08f);
                OutlineColor = new Color(0f, 0.25f, 0.05f);
                SelectionColor = Parse("#A040FF");
            }
        }

        private static Color Parse(string hex)
        {
            if (!ColorUtility.TryParseHtmlString(hex, out var color))
                throw new InvalidDataException("Invalid palette color: " + hex);
            return color;
        }

        /// <summary>
        /// Accepts warm tones where red exceeds green and green exceeds blue. For example, (1, 0.5,
        /// 0) passes, while pure red fails because green must exceed 0.035.
        /// </summary>
        internal static bool IsOrange(Color color)
            => color.r > 0.32f && color.g > 0.035f && color.g < 0.95f && color.b < 0.32f &&
               color.r > color.g * 1.06f && color.g > color.b * 1.25f;

        internal static Color Accent(Color original)
        {
            if (!IsOrange(original)) return original;
            // Darker oranges (red below 0.65) map to DarkColor and brighter ones to MainColor,
            // keeping the original alpha.
            var base_ = original.r < 0.65f ? DarkColor : MainColor;
            base_.a = original.a;
            return base_;
        }

        internal static Color Alpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        internal static Color SelectionAccent(Color original)
        {
            Color.RGBToHSV(original, out float hue, out float saturation, out float value);
            // Only hues from 0.5 to 0.7 (cyan through blue) with saturation of at least 0.3 are
            // recolored. The result keeps their saturation, value and alpha.
            if (hue < 0.5f || hue > 0.7f || saturation < 0.3f) return original;
            Color.RGBToHSV(SelectionColor, out float selectionHue, out _, out _);
            return Alpha(Color.HSVToRGB(selectionHue, saturation, value), original.a);
        }
    }
}

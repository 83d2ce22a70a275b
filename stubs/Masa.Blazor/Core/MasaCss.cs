// Stands in for Masa.Blazor: turns the callers' sizes and colour names into CSS.
using System.Globalization;

namespace Masa.Blazor
{
    internal static class MasaCss
    {
        /// <summary>30 → "30px", "30" → "30px", "100%" stays; null stays null.</summary>
        public static string Unit(StringNumber value)
        {
            if (value == null)
            {
                return null;
            }
            var text = value.ToString();
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? text + "px" : text;
        }

        /// <summary>Theme names ("primary", also "Color.Primary") map to colours; anything else is used as CSS.</summary>
        public static string Color(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            var key = name.StartsWith("Color.") ? name.Substring(6).ToLowerInvariant() : name;
            return key switch
            {
                "primary" => "#1976d2",
                "secondary" => "#424242",
                "accent" => "#82b1ff",
                "error" => "#ff5252",
                "info" => "#2196f3",
                "success" => "#4caf50",
                "warning" => "#fb8c00",
                "default" => null,
                _ => key
            };
        }

        /// <summary>"name:value;" when value is set, else "".</summary>
        public static string Prop(string name, string value) => string.IsNullOrEmpty(value) ? "" : $"{name}:{value};";

        public static bool IsTrue(StringBoolean value) => value != null && value.Match(s => s == "true", b => b);
    }
}

/*
 * Keeps two boolean preferences in a private Settings object that mirrors settings.json under the
 * application root. InitConfig loads the object once, and each property setter writes the whole
 * object back at once. GlobalCache holds the list of local templates.
 */
using System.Text.Json;

namespace Watermark.Shared.Models
{
    /// <summary>
    /// 应用设置，保存在应用目录的 settings.json
    /// </summary>
    public static class GlobalConfig
    {
        class Settings
        {
            public bool AGREE_PRIVATE { get; set; }
            public bool DARK_MODE { get; set; }
        }

        /// <summary>
        /// Starts with defaults, so any read before InitConfig completes sees false for both
        /// settings.
        /// </summary>
        static Settings settings = new();

        static string SettingsFile => Global.AppPath.Root + "settings.json";

        /// <summary>已同意隐私协议</summary>
        public static bool AGREE_PRIVATE
        {
            get => settings.AGREE_PRIVATE;
            set { settings.AGREE_PRIVATE = value; Save(); }
        }

        /// <summary>深色模式</summary>
        public static bool DARK_MODE
        {
            get => settings.DARK_MODE;
            set { settings.DARK_MODE = value; Save(); }
        }

        /// <summary>读取设置；没有或读不了时用默认值</summary>
        public static async Task InitConfig()
        {
            try
            {
                // A missing file, a JSON null, or any read or parse failure all leave the defaults
                // in place. The file is rewritten with those values on the next setter call.
                settings = File.Exists(SettingsFile)
                    ? JsonSerializer.Deserialize<Settings>(await File.ReadAllTextAsync(SettingsFile)) ?? new()
                    : new();
            }
            catch (Exception)
            {
                settings = new();
            }
        }

        static void Save() => File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings));
    }

    /// <summary>
    /// 本地模板缓存（含缩略图）
    /// </summary>
    public static class GlobalCache
    {
        /// <summary>
        /// Global.InitTemplateMarket rebuilds this list by clearing it and adding one entry per
        /// readable template folder.
        /// </summary>
        public static List<WMZipedTemplate> DownloadedTemplates { get; set; } = new();
    }
}

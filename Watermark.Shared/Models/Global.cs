/*
 * Holds process-wide state and helpers shared by the UI and the renderer: the application folder
 * tree under a configurable root, the server URL, the signed-in user and export settings, JSON
 * load and save of WMCanvas templates, small file and JavaScript interop helpers, and a recursive
 * PropertyChanged subscriber for editing a canvas. Paths are joined by plain string concatenation,
 * so every AppPath folder must end in a directory separator. The market date and the saved account
 * are kept as small files directly under Root.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text.Json;
using Microsoft.JSInterop;
using Watermark.Shared.Enums;

namespace Watermark.Shared.Models
{
    public static partial class Global
    {
        /// <summary>
        /// 应用目录；每个目录以分隔符结尾，用到时创建
        /// </summary>
        public static class AppPath
        {
            /// <summary>根目录：宿主设置的值，否则 WATERMARK_HOME，否则用户目录下的 .watermark</summary>
            public static string Root
            {
                get
                {
                    // field holds the value the host assigned. Assigning null falls back to
                    // WATERMARK_HOME and then to .watermark in the user profile.
                    var root = field ?? Environment.GetEnvironmentVariable("WATERMARK_HOME");
                    if (string.IsNullOrEmpty(root))
                        root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".watermark");
                    return Dir(root);
                }
                set;
            }
            public static string TemplatesFolder => Dir(Root + "Templates");
            public static string ThumbnailFolder => Dir(Root + "Thumbnail");
            public static string MarketFolder => Dir(Root + "Market");
            public static string LogoesFolder => Dir(Root + "Logoes");
            public static string FontsFolder => Dir(Root + "Fonts");
            public static string OutputFolder => Dir(Root + "Output");

            static string Dir(string path)
            {
                // Trims any trailing separator and adds exactly one, so "/home/u/.watermark" and
                // "/home/u/.watermark/" both become "/home/u/.watermark/". The directory is
                // created on every access, so reading any folder property touches the disk.
                path = Path.TrimEndingDirectorySeparator(path) + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>服务器地址：WATERMARK_API，默认本机 5200 端口，以 / 结尾</summary>
        public static string ApiUrl
        {
            get
            {
                var url = field ?? Environment.GetEnvironmentVariable("WATERMARK_API");
                if (string.IsNullOrEmpty(url)) url = "http://127.0.0.1:5200/";
                return url.EndsWith('/') ? url : url + "/";
            }
            set;
        }

        /// <summary>
        /// The setter turns null into an empty user, so CurrentUser is never null and an empty ID
        /// marks nobody logged in.
        /// </summary>
        public static WMLoginChildModel CurrentUser { get; set => field = value ?? new(); } = new();
        public static DeviceType DeviceType { get; set; }
        public static DeviceType Device => DeviceType;
        /// <summary>导出分辨率："default" 原图，"1080"、"2160" 为目标高度</summary>
        public static string Resolution { get; set; } = "default";
        /// <summary>导出 JPEG 质量</summary>
        public static int Quality { get; set; } = 100;
        /// <summary>
        /// Falls back to AppPath.OutputFolder until a path is assigned, and again after null is
        /// assigned.
        /// </summary>
        public static string OutPutPath { get => field ?? AppPath.OutputFolder; set; }
        public static string PrimaryKey { get; set; }
        public static Action Callback { get; set; }

        /// <summary>
        /// Serializing and deserializing use the same options, so templates round-trip.
        /// Out-of-order metadata lets the "$type" discriminator of IWMControl appear anywhere in an
        /// object.
        /// </summary>
        static readonly JsonSerializerOptions jsonOptions = new()
        {
            AllowOutOfOrderMetadataProperties = true,
            PropertyNameCaseInsensitive = true,
            WriteIndented = true
        };

        public static string CanvasSerialize(WMCanvas canvas) => JsonSerializer.Serialize(canvas, jsonOptions);

        public static WMCanvas ReadConfig(string json) => JsonSerializer.Deserialize<WMCanvas>(json, jsonOptions);

        public static WMCanvas ReadConfigFromPath(string configPath) => ReadConfig(File.ReadAllText(configPath));

        /// <summary>读取 TemplatesFolder/id/config.json，不存在时返回 null</summary>
        public static async Task<WMCanvas> GetCanvas(string templateId)
        {
            // A file that exists but is malformed still throws from the deserializer; only a
            // missing file gives null.
            var path = AppPath.TemplatesFolder + templateId + Path.DirectorySeparatorChar + "config.json";
            if (!File.Exists(path)) return null;
            return ReadConfig(await File.ReadAllTextAsync(path));
        }

        /// <summary>把文件内容读入 dic[key]；文件不存在或读不了时跳过</summary>
        public static void ImageFile2Base64(ConcurrentDictionary<string, byte[]> dic, string path, string key)
        {
            try
            {
                // Stores the raw file bytes under key and overwrites any earlier entry. Only
                // IOException is swallowed, so other failures reach the caller.
                if (File.Exists(path)) dic[key] = File.ReadAllBytes(path);
            }
            catch (IOException) { }
        }

        public static Task<byte[]> GetBase64(string path) => File.ReadAllBytesAsync(path);

        /// <summary>页面的 JS 函数 byteToUrl 生成对象 URL</summary>
        public static Task<string> Byte2Url(IJSRuntime js, byte[] bytes) => js.InvokeAsync<string>("byteToUrl", bytes).AsTask();

        /// <summary>页面的 JS 函数 revokeUrl 释放对象 URL</summary>
        public static Task RevokeUrl(IJSRuntime js, string url) => js.InvokeVoidAsync("revokeUrl", url).AsTask();

        /// <summary>模板在市场中的预览图地址</summary>
        public static string GetSrc(string watermarkId) => ApiUrl + "preview/" + watermarkId;

        static readonly string[] imageExtensions = [".jpg", ".jpeg", ".png", ".webp", ".bmp"];

        /// <summary>不支持的图片格式时抛出异常</summary>
        public static void CheckImageExtension(string path)
        {
            // The extension is compared in lower case, so "photo.JPG" passes. A path without an
            // extension yields an empty string and throws.
            var ext = Path.GetExtension(path).ToLowerInvariant();
            if (!imageExtensions.Contains(ext))
                throw new NotSupportedException("不支持的图片格式：" + ext);
        }

        /// <summary>监听画布及其所有嵌套对象的属性变化</summary>
        public static void Subscribe(WMCanvas canvas, PropertyChangedEventHandler handler) => Subscribe((object)canvas, handler);

        static void Subscribe(object obj, PropertyChangedEventHandler handler)
        {
            // Collections are walked item by item, and strings are excluded because they enumerate
            // as chars. Dictionary entries enumerate as KeyValuePair values, which do not
            // implement INotifyPropertyChanged, so the contents of Exif are skipped.
            if (obj is IEnumerable list and not string)
            {
                foreach (var item in list) Subscribe(item, handler);
                return;
            }
            if (obj is not INotifyPropertyChanged n) return;
            // Removing before adding keeps the handler attached once. Calling Subscribe again
            // after adding containers or controls therefore attaches the new objects without
            // doubling events on the old ones.
            n.PropertyChanged -= handler;
            n.PropertyChanged += handler;
            foreach (var p in obj.GetType().GetProperties())
            {
                // Follows only non-indexed reference-type properties other than string: value
                // types cannot raise PropertyChanged, and indexers need arguments.
                if (p.GetIndexParameters().Length == 0 && !p.PropertyType.IsValueType && p.PropertyType != typeof(string))
                    Subscribe(p.GetValue(obj), handler);
            }
        }

        static string DateFile => AppPath.Root + "market_date.txt";

        /// <summary>上次清理市场缓存的时间；没有记录时为最早时间</summary>
        public static DateTime ReadDate() =>
            File.Exists(DateFile) && DateTime.TryParse(File.ReadAllText(DateFile), null, System.Globalization.DateTimeStyles.RoundtripKind, out var d) ? d : DateTime.MinValue;

        /// <summary>
        /// Written in round-trip "o" format, so ReadDate, which parses with RoundtripKind, gets
        /// back the same instant and kind. A missing or unparsable file reads as DateTime.MinValue.
        /// </summary>
        public static void WriteDate() => File.WriteAllText(DateFile, DateTime.Now.ToString("o"));

        public static WMLoginChildModel SetUserInfo(WMLoginChildModel user) => user ?? new();

        static string AccountFile => AppPath.Root + "account.json";

        /// <summary>保存账号和密码 MD5，供重新登录</summary>
        public static Task WriteAccount2LocalAsync(string userName, string passwordMd5) =>
            File.WriteAllTextAsync(AccountFile, JsonSerializer.Serialize(new[] { userName, passwordMd5 }));

        /// <summary>读取保存的账号；没有时两项为 null</summary>
        public static async Task<(string UserName, string PasswordMd5)> ReadAccountFromLocalAsync()
        {
            if (!File.Exists(AccountFile)) return (null, null);
            // The file holds the JSON array written by WriteAccount2LocalAsync, with the user name
            // first and the password MD5 second.
            var a = JsonSerializer.Deserialize<string[]>(await File.ReadAllTextAsync(AccountFile));
            return (a[0], a[1]);
        }
    }
}

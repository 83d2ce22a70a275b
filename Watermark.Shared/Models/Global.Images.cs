/*
 * Image and font helpers in Global, built on SkiaSharp. WriteThumbnailImage scales photos down to
 * JPEG thumbnails. ReadFont and GetRatio draw small PNG previews through DataUrl and return them
 * as data URLs for display. FontFile resolves custom font names, first in the fonts folder and
 * then in a template folder. It keeps loaded typefaces in a process-wide cache that InitFonts
 * fills ahead of rendering.
 */
using System.Collections.Concurrent;
using SkiaSharp;

namespace Watermark.Shared.Models
{
    public static partial class Global
    {
        /// <summary>
        /// Longest side of a thumbnail, in pixels.
        /// </summary>
        const int ThumbnailMax = 1200;
        static readonly string[] fontExtensions = [".ttf", ".otf", ".ttc"];
        /// <summary>
        /// Keyed by font name only and never cleared, so a typeface stays loaded for the life of
        /// the process.
        /// </summary>
        static readonly ConcurrentDictionary<string, SKTypeface> fontCache = new();

        /// <summary>
        /// 写缩略图：长边不超过 1200 px 的 JPEG，覆盖已有文件
        /// </summary>
        public static void WriteThumbnailImage(SKBitmap bitmap, string destPath)
        {
            // A null bitmap writes nothing.
            if (bitmap == null) return;
            // The scale never goes above 1, so small images are not enlarged: 6000×4000 gives sc
            // 0.2 → 1200×800, and 800×600 stays 800×600.
            float sc = Math.Min(1f, (float)ThumbnailMax / Math.Max(bitmap.Width, bitmap.Height));
            // Each side is kept at least 1 px; a 10000×5 image scales to 1200×0.6, which becomes
            // 1200×1.
            var info = new SKImageInfo(Math.Max(1, (int)(bitmap.Width * sc)), Math.Max(1, (int)(bitmap.Height * sc)));
            using var small = bitmap.Resize(info, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            using var data = small.Encode(SKEncodedImageFormat.Jpeg, 85);
            // Creates the destination folder if needed, so callers can write into new template
            // folders.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destPath)));
            File.WriteAllBytes(destPath, data.ToArray());
        }

        /// <summary>
        /// 按 EXIF 方向摆正后写缩略图；文件不是可解码的图片时抛出异常
        /// </summary>
        public static void WriteThumbnailImage(string srcPath, string destPath)
        {
            // A null result from WatermarkHelper.Load becomes a NotSupportedException naming the
            // file.
            using var bitmap = WatermarkHelper.Load(srcPath) ?? throw new NotSupportedException("不支持的图片格式：" + Path.GetFileName(srcPath));
            WriteThumbnailImage(bitmap, destPath);
        }

        /// <summary>
        /// Runs on the thread pool; decoding and encoding errors surface when the task is awaited.
        /// </summary>
        public static Task WriteThumbnailImageAsync(string srcPath, string destPath) => Task.Run(() => WriteThumbnailImage(srcPath, destPath));

        /// <summary>
        /// 字体目录中的字体：键为文件名（不含扩展名，即 WMText.FontFamily 的值），值为该字体的预览图 data URL
        /// </summary>
        public static Dictionary<string, string> ReadFont()
        {
            var fonts = new Dictionary<string, string>();
            // Only files with a font extension, in path order, so the previews come out in a
            // stable order.
            foreach (var file in Directory.GetFiles(AppPath.FontsFolder).Where(f => fontExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())).Order())
            {
                var key = Path.GetFileNameWithoutExtension(file);
                // No template folder is given, so only the fonts folder is searched, or the cache
                // is hit.
                var tf = FontFile(key, null);
                // Files SkiaSharp cannot load get no preview and are left out of the result.
                if (tf == null) continue;
                fonts[key] = DataUrl(300, 100, cv =>
                {
                    using var font = new SKFont(tf, 40);
                    // Shrinks the text to fit 280 of the 300 px width: a name 560 px wide at size
                    // 40 is drawn at size 20. Math.Max prevents a division by zero on an empty
                    // measurement.
                    font.Size = Math.Min(40, 40 * 280 / Math.Max(1, font.MeasureText(key)));
                    using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
                    cv.DrawText(key, 150, 64, SKTextAlign.Center, font, paint);
                });
            }
            return fonts;
        }

        /// <summary>
        /// 预先载入模板文字用到的自定义字体（渲染时也会按需载入）
        /// </summary>
        public static Task InitFonts(IEnumerable<WMCanvas> canvases) => Task.Run(() =>
        {
            foreach (var canvas in canvases)
            {
                var folder = AppPath.TemplatesFolder + canvas.ID + Path.DirectorySeparatorChar;
                // Takes the controls of every child area, then adds those in containers one level
                // down; deeper nesting is not walked.
                var controls = canvas.Children.SelectMany(c => c.Controls).ToList();
                controls.AddRange(controls.OfType<WMContainer>().SelectMany(c => c.Controls).ToList());
                // Only the cache side effect matters here; names that resolve to nothing are
                // skipped silently.
                foreach (var text in controls.OfType<WMText>()) FontFile(text.FontFamily, folder);
            }
        });

        /// <summary>
        /// 按键找字体文件：先字体目录，再模板目录；找不到（如系统字体族名）时返回 null
        /// </summary>
        internal static SKTypeface FontFile(string key, string templateFolder)
        {
            if (string.IsNullOrEmpty(key)) return null;
            // A cached name is returned whatever templateFolder is passed, so the first file
            // loaded under a name wins.
            if (fontCache.TryGetValue(key, out var tf)) return tf;
            // The shared fonts folder is searched before the template's own folder.
            foreach (var dir in new[] { AppPath.FontsFolder, templateFolder })
            {
                if (dir == null || !Directory.Exists(dir)) continue;
                // Extensions are tried in the order .ttf, .otf, .ttc.
                var file = fontExtensions.Select(e => Path.Combine(dir, key + e)).FirstOrDefault(File.Exists);
                // If another thread cached the same name first, GetOrAdd returns that typeface
                // instead.
                if (file != null && SKTypeface.FromFile(file) is SKTypeface loaded) return fontCache.GetOrAdd(key, loaded);
            }
            return null;
        }

        /// <summary>
        /// Preset aspect ratios as width:height text; the values may be decimals, such as 2.39.
        /// </summary>
        static readonly string[] ratios = ["1:1", "16:9", "9:16", "3:2", "2:3", "4:3", "3:4", "21:9", "18:9", "1.85:1", "2.39:1"];

        /// <summary>
        /// 每个预设比例 -> 小预览图（该比例的矩形和文字）的 data URL
        /// </summary>
        public static Dictionary<string, string> GetRatio() => ratios.ToDictionary(r => r, r =>
        {
            // Invariant parsing keeps "1.85" and "2.39" correct under locales that use a decimal
            // comma.
            var wh = r.Split(':').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // The longer side becomes 80 px: 16:9 gives sc 5, so the rectangle is 80×45, centred
            // in the 100×100 tile.
            float sc = 80 / Math.Max(wh[0], wh[1]);
            return DataUrl(100, 100, cv =>
            {
                using var fill = new SKPaint { Color = new SKColor(0xFFE0E0E0), IsAntialias = true };
                using var stroke = new SKPaint { Color = new SKColor(0xFF616161), IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 2 };
                var rect = SKRect.Create(50 - wh[0] * sc / 2, 50 - wh[1] * sc / 2, wh[0] * sc, wh[1] * sc);
                cv.DrawRoundRect(rect, 4, 4, fill);
                cv.DrawRoundRect(rect, 4, 4, stroke);
                using var font = new SKFont(SKTypeface.Default, 18);
                using var text = new SKPaint { Color = new SKColor(0xFF424242), IsAntialias = true };
                // The ratio label is drawn in the default typeface, centred at x 50 with its
                // baseline at y 56.
                cv.DrawText(r, 50, 56, SKTextAlign.Center, font, text);
            });
        });

        /// <summary>
        /// Draws onto a transparent w×h surface and returns it as a base64 PNG data URL, ready for
        /// an img src.
        /// </summary>
        static string DataUrl(int w, int h, Action<SKCanvas> draw)
        {
            using var surface = SKSurface.Create(new SKImageInfo(w, h));
            surface.Canvas.Clear(SKColors.Transparent);
            draw(surface.Canvas);
            using var img = surface.Snapshot();
            using var data = img.Encode(SKEncodedImageFormat.Png, 100);
            return "data:image/png;base64," + Convert.ToBase64String(data.ToArray());
        }
    }
}

/*
 * Reads photo metadata and image size into display strings keyed by fixed names. MetadataExtractor
 * supplies EXIF tags, and SkiaSharp's codec supplies pixel size and orientation. Missing or
 * invalid tags become empty strings rather than being left out, so every key in the summary is
 * always present. DefaultMeta and ReadAllExif supply sample data and Chinese labels over the same
 * keys.
 */
using System.Globalization;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using SkiaSharp;

namespace Watermark.Shared.Models
{
    /// <summary>
    /// 读取照片的 EXIF，键为 Make, Model, LensModel, FocalLength, FNumber, ExposureTime, ISO, DateTime, Width, Height，
    /// 值为显示文本（如 f/1.8、1/125s）。
    /// </summary>
    public static class ExifHelper
    {
        /// <summary>
        /// Invariant culture keeps decimal points and digits the same on every device locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// 模板预览用的示例数据，每次返回新的副本。
        /// </summary>
        public static Dictionary<string, string> DefaultMeta => new()
        {
            ["Make"] = "Canon",
            ["Model"] = "EOS R5",
            ["LensModel"] = "RF24-70mm F2.8 L IS USM",
            ["FocalLength"] = "50mm",
            ["FNumber"] = "f/2.8",
            ["ExposureTime"] = "1/250s",
            ["ISO"] = "100",
            ["DateTime"] = "2024-05-01 10:30:00",
            ["Width"] = "6000",
            ["Height"] = "4000",
        };

        /// <summary>
        /// Runs the file reads on the thread pool; exceptions from ReadImage surface when the task
        /// is awaited.
        /// </summary>
        public static Task<Dictionary<string, string>> ReadImageAsync(string path) => Task.Run(() => ReadImage(path));

        /// <summary>
        /// 读取一张照片；文件不存在或不是可解码的图片时抛出异常。
        /// </summary>
        public static Dictionary<string, string> ReadImage(string path)
        {
            var dirs = ImageMetadataReader.ReadMetadata(path);
            // The codec is created only to read size and orientation; Create returns null for
            // undecodable files, which becomes NotSupportedException.
            using var codec = SKCodec.Create(path) ?? throw new NotSupportedException(Path.GetFileName(path));
            // Make and Model come from IFD0; lens and exposure values come from the Exif SubIFD.
            // Either may be absent, which gives empty strings.
            var ifd0 = dirs.OfType<ExifIfd0Directory>().FirstOrDefault();
            var sub = dirs.OfType<ExifSubIfdDirectory>().FirstOrDefault();
            // These four orientations are rotated by 90°, so width and height are swapped. A
            // 6000×4000 image tagged RightTop reports Width 4000, Height 6000.
            bool swap = codec.EncodedOrigin is SKEncodedOrigin.LeftTop or SKEncodedOrigin.RightTop or SKEncodedOrigin.RightBottom or SKEncodedOrigin.LeftBottom;

            var meta = new Dictionary<string, string>
            {
                ["Make"] = ifd0?.GetString(ExifDirectoryBase.TagMake)?.Trim() ?? "",
                ["Model"] = ifd0?.GetString(ExifDirectoryBase.TagModel)?.Trim() ?? "",
                ["LensModel"] = sub?.GetString(ExifDirectoryBase.TagLensModel)?.Trim() ?? "",
                ["FocalLength"] = Number(sub, ExifDirectoryBase.TagFocalLength, d => d.ToString("0.#", Inv) + "mm"),
                ["FNumber"] = Number(sub, ExifDirectoryBase.TagFNumber, d => "f/" + d.ToString("0.#", Inv)),
                ["ExposureTime"] = Number(sub, ExifDirectoryBase.TagExposureTime,
                    d => d >= 1 ? d.ToString("0.#", Inv) + "s" : "1/" + Math.Round(1 / d).ToString(Inv) + "s"),
                ["ISO"] = sub != null && sub.TryGetInt32(ExifDirectoryBase.TagIsoEquivalent, out var iso) ? iso.ToString(Inv) : "",
                ["DateTime"] = "",
                ["Width"] = (swap ? codec.Info.Height : codec.Info.Width).ToString(Inv),
                ["Height"] = (swap ? codec.Info.Width : codec.Info.Height).ToString(Inv),
            };
            // The original capture time is preferred, then IFD0's DateTime; if neither parses,
            // DateTime stays "".
            if ((sub != null && sub.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out var dt))
                || (ifd0 != null && ifd0.TryGetDateTime(ExifDirectoryBase.TagDateTime, out dt)))
                meta["DateTime"] = dt.ToString("yyyy-MM-dd HH:mm:ss", Inv);
            return meta;
        }

        /// <summary>
        /// Gives "" for a missing tag, a zero denominator or a non-positive value. Exposures under
        /// a second become a rounded reciprocal: 0.004 gives "1/250s", 0.3 gives "1/3s". A value
        /// such as 2.5 gives "2.5s", and an FNumber of 4.5 gives "f/4.5".
        /// </summary>
        static string Number(ExifSubIfdDirectory dir, int tag, Func<double, string> format)
            => dir != null && dir.TryGetRational(tag, out var r) && r.Denominator != 0 && r.ToDouble() > 0 ? format(r.ToDouble()) : "";

        /// <summary>
        /// Keys not listed here pass through ReadAllExif unchanged.
        /// </summary>
        static readonly Dictionary<string, string> Labels = new()
        {
            ["Make"] = "品牌", ["Model"] = "型号", ["LensModel"] = "镜头", ["FocalLength"] = "焦距", ["FNumber"] = "光圈",
            ["ExposureTime"] = "快门", ["ISO"] = "ISO", ["DateTime"] = "拍摄时间", ["Width"] = "宽度", ["Height"] = "高度",
        };

        /// <summary>
        /// “全部 EXIF”对话框用：键换成中文名称，值原样保留。
        /// </summary>
        public static Dictionary<string, string> ReadAllExif(Dictionary<string, string> meta)
            => meta.ToDictionary(x => Labels.TryGetValue(x.Key, out var l) ? l : x.Key, x => x.Value);
    }
}

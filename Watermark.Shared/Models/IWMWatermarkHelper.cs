using SkiaSharp;

namespace Watermark.Shared.Models
{
    /// <summary>
    /// 水印渲染：预览、导出、模板缩略图与拼图都经由这里，返回 JPEG 字节。
    /// </summary>
    public interface IWMWatermarkHelper
    {
        /// <summary>
        /// 按模板渲染。source 非空时代替 canvas.Path 的照片；preview 可降采样，
        /// preview 为 false 时应用 Global.Resolution（目标高度，只缩小）和 Global.Quality。
        /// </summary>
        Task<byte[]> GenerationAsync(WMCanvas canvas, SKBitmap? source = null, bool async = false, bool preview = false);

        /// <summary>
        /// 拼接照片：horizon 为 true 时左右并排，否则上下堆叠。
        /// </summary>
        Task<byte[]> SplitImages(List<string> paths, bool horizon, bool preview);
    }
}

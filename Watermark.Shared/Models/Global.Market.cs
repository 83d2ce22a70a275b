/*
 * Fills GlobalCache.DownloadedTemplates from the subdirectories of the templates folder. When no
 * subdirectory holds a config.json yet, it first passes each recommended and visible market entry
 * to api.Download, then rescans and raises Global.Callback.
 */
namespace Watermark.Shared.Models
{
    public static partial class Global
    {
        /// <summary>
        /// 启动时调用：本地还没有模板时先下载市场推荐的模板，再把本地模板读入 GlobalCache.DownloadedTemplates。
        /// 服务器不可用时只读本地。
        /// </summary>
        public static async Task InitTemplateMarket(APIHelper api)
        {
            var folder = AppPath.TemplatesFolder;
            // Only top-level subdirectories are checked, and one counts only when it holds
            // config.json, so an empty folder or folders without configs both lead to the
            // download.
            if (!Directory.GetDirectories(folder).Any(d => File.Exists(Path.Combine(d, "config.json"))))
            {
                foreach (var t in (await api.GetWatermarks("", 1, 999, "countDesc")).Where(x => x.Recommend && x.Visible))
                {
                    await api.Download(t.WatermarkId, t.UserId);
                }
            }
            // Cleared before the rescan so that calling this again rebuilds the list instead of
            // appending duplicates.
            GlobalCache.DownloadedTemplates.Clear();
            foreach (var dir in Directory.GetDirectories(folder))
            {
                try
                {
                    var canvas = ReadConfigFromPath(Path.Combine(dir, "config.json"));
                    // The directory name becomes the template ID, which matches the
                    // TemplatesFolder + id paths that GetCanvas and the renderer build.
                    GlobalCache.DownloadedTemplates.Add(new WMZipedTemplate
                    {
                        WatermarkId = Path.GetFileName(dir),
                        WMCanvas = canvas,
                        CanvasType = canvas.CanvasType,
                        Name = canvas.Name
                    });
                }
                catch (Exception)
                {
                    // 没有 config.json 或无法读取的目录不算模板
                }
            }
            // 首页此时可能已显示，通过回调刷新
            Callback?.Invoke();
        }
    }
}

// Stand-in for the phone: replaces only ClientInstance's members that touch the device.
// Haptics and the status bar do nothing; the file picker hands out the images of the folder
// WATERMARK_PICK one per call in name order (the font picker its first font file); saving writes
// into Global.AppPath.OutputFolder.
using Watermark.Andorid;
using Watermark.Shared.Models;

namespace WebViewHost
{
    public class DeviceClient : ClientInstance
    {
        static readonly string[] imageExtensions = [".jpg", ".jpeg", ".png"];

        int picked;

        public DeviceClient(APIHelper api, WMDesignFunc designFunc) : base(api, designFunc)
        {
        }

        /// <summary>剪贴板的内容</summary>
        public string Text { get; private set; }

        public override string GetVersion()
        {
            return typeof(ClientInstance).Assembly.GetName().Version.ToString();
        }

        public override void Haptic()
        {
        }

        public override void SetColor(string hex)
        {
        }

        public override Task SetTextAsync(string text)
        {
            Text = text;
            return Task.CompletedTask;
        }

        public override Task<string> PickAsync()
        {
            var images = Pickable(imageExtensions);
            return Task.FromResult(images.Length == 0 ? null : images[picked++ % images.Length]);
        }

        /// <summary>字体选择器：WATERMARK_PICK 中按名称排序的第一个字体文件</summary>
        public override Task<string> PickFontAsync()
        {
            return Task.FromResult(Pickable(fontExtensions).FirstOrDefault());
        }

        /// <summary>WATERMARK_PICK 中这些扩展名的文件，按名称排序</summary>
        static string[] Pickable(string[] extensions)
        {
            var folder = Environment.GetEnvironmentVariable("WATERMARK_PICK");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return [];
            return Directory.GetFiles(folder)
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Order(StringComparer.Ordinal).ToArray();
        }

        public override void Save(byte[] image, string fileName)
        {
            File.WriteAllBytes(Path.Combine(Global.AppPath.OutputFolder, fileName + ".jpg"), image);
        }
    }
}

using System.Text.Json;
using Watermark.Shared.Models;

namespace Watermark.Andorid
{
    /// <summary>
    /// 手机端的宿主功能。碰到手机的成员是 virtual，本机的替身宿主只替换它们。
    /// </summary>
    public class ClientInstance : IClientInstance
    {
        static readonly HttpClient http = new();
        protected static readonly string[] fontExtensions = [".ttf", ".otf", ".ttc"];

        readonly APIHelper api;
        readonly WMDesignFunc designFunc;
        string packageUrl;

        public ClientInstance(APIHelper api, WMDesignFunc designFunc)
        {
            this.api = api;
            this.designFunc = designFunc;
        }

        public string UpdateMessage { get; private set; } = "";
        public string UpdateVersion { get; private set; } = "";

        /// <summary>
        /// 替身：支付服务在这里拿不到，总是回答未支付。
        /// </summary>
        public virtual Task<API<string>> AliPays(decimal cost, string tradeName)
        {
            return Task.FromResult(new API<string> { success = false, message = new APIMessage { content = "支付服务不可用，未支付" } });
        }

        public async Task ReLogin()
        {
            try
            {
                var (userName, md5) = await Global.ReadAccountFromLocalAsync();
                if (string.IsNullOrEmpty(userName)) return;
                var re = await api.LoginIn(userName, md5, true);
                if (re.success && re.data?.data != null)
                    Global.CurrentUser = Global.SetUserInfo(re.data.data);
            }
            catch (Exception)
            {
            }
        }

        public async Task<bool> CheckUpdate(string appName)
        {
            try
            {
                var json = await http.GetStringAsync(Global.ApiUrl + "app/latest?name=" + Uri.EscapeDataString(appName));
                var release = JsonSerializer.Deserialize<API<AppRelease>>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                if (release?.success != true || release.data == null) return false;
                UpdateVersion = release.data.Version ?? "";
                UpdateMessage = release.data.Message ?? "";
                packageUrl = release.data.Url;
                return Version.TryParse(UpdateVersion, out var latest) && Version.TryParse(GetVersion(), out var current) && latest > current;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 下载安装包，进度取自 Content-Length；网络出错时安静地结束
        /// </summary>
        public async Task Update(Action<long, long> progress)
        {
            if (packageUrl == null) return;
            var file = Path.Combine(Global.AppPath.Root, "update.apk");
            try
            {
                using var response = await http.GetAsync(packageUrl, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                long total = response.Content.Headers.ContentLength ?? 0;
                await using var input = await response.Content.ReadAsStreamAsync();
                await using var output = File.Create(file);
                var buffer = new byte[81920];
                long read = 0;
                int n;
                while ((n = await input.ReadAsync(buffer)) > 0)
                {
                    await output.WriteAsync(buffer.AsMemory(0, n));
                    read += n;
                    if (total > 0) progress(read, total);
                }
            }
            catch (Exception)
            {
                return;
            }
#if ANDROID
            var apk = new Java.IO.File(file);
            var uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Platform.AppContext, Platform.AppContext.PackageName + ".fileProvider", apk);
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
            intent.SetDataAndType(uri, "application/vnd.android.package-archive");
            intent.AddFlags(Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.GrantReadUriPermission);
            Platform.AppContext.StartActivity(intent);
#endif
        }

        public virtual string GetVersion()
        {
            return AppInfo.Current.VersionString;
        }

        public virtual void Haptic()
        {
            HapticFeedback.Default.Perform(HapticFeedbackType.Click);
        }

        public virtual void SetColor(string hex)
        {
#if ANDROID
            Platform.CurrentActivity?.Window?.SetStatusBarColor(Android.Graphics.Color.ParseColor(hex));
#endif
        }

        public virtual Task SetTextAsync(string text)
        {
            return Clipboard.Default.SetTextAsync(text);
        }

        public virtual async Task<string> PickAsync()
        {
            var result = await FilePicker.Default.PickAsync(new PickOptions { FileTypes = FilePickerFileType.Images });
            return result?.FullPath;
        }

        /// <summary>
        /// 选字体文件：不限类型，导入时按扩展名筛
        /// </summary>
        public virtual async Task<string> PickFontAsync()
        {
            var result = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = "选择字体" });
            return result?.FullPath;
        }

        /// <summary>
        /// 保存到相册（仅 Android）
        /// </summary>
        public virtual void Save(byte[] image, string fileName)
        {
#if ANDROID
            var values = new Android.Content.ContentValues();
            values.Put(Android.Provider.MediaStore.IMediaColumns.DisplayName, fileName + ".jpg");
            values.Put(Android.Provider.MediaStore.IMediaColumns.MimeType, "image/jpeg");
            values.Put(Android.Provider.MediaStore.IMediaColumns.RelativePath, Android.OS.Environment.DirectoryPictures);
            var resolver = Platform.AppContext.ContentResolver;
            var uri = resolver.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, values);
            using var stream = resolver.OpenOutputStream(uri);
            stream.Write(image, 0, image.Length);
#endif
        }

        public async Task<WMDesignFunc> GetWMDesignFunc(string cid)
        {
            designFunc.CurrentCanvas = await Global.GetCanvas(cid);
            designFunc.SelectDefaultImageEvt = PickAsync;
            designFunc.SelectContainer = async container => container.Path = await PickAsync() ?? "";
            designFunc.SelectLogo = async logo =>
            {
                var file = await PickAsync();
                if (string.IsNullOrEmpty(file)) return;
                var name = Guid.NewGuid().ToString("N") + Path.GetExtension(file);
                File.Copy(file, Global.AppPath.LogoesFolder + name);
                logo.Path = name;
            };
            designFunc.ImportFontEvt = async id =>
            {
                var file = await PickFontAsync();
                if (string.IsNullOrEmpty(file) || !fontExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())) return;
                File.Copy(file, Global.AppPath.FontsFolder + Path.GetFileName(file), true);
            };
            return designFunc;
        }

        /// <summary>服务器返回的最新版本</summary>
        public class AppRelease
        {
            public string Version { get; set; }
            public string Message { get; set; }
            public string Url { get; set; }
        }
    }
}

/*
 * Client for the online service at Global.ApiUrl. Most calls go through Send, which posts or gets
 * JSON and turns every outcome, including exceptions, into an API<T> with success and message
 * filled in. Passwords are MD5-hashed via Hashed before they leave the device. GetWatermarks,
 * TemplateExists and Download bypass Send and return plain values instead. Download and
 * UploadWatermark also move template folders to and from zip files under Global.AppPath.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Watermark.Shared.Enums;

namespace Watermark.Shared.Models
{
    /// <summary>
    /// 在线服务接口，地址为 Global.ApiUrl。不返回 null、不抛异常：失败时 success=false，message.content 为原因。
    /// </summary>
    public class APIHelper
    {
        /// <summary>
        /// One shared client for all requests; the 30-second timeout also bounds template downloads
        /// and uploads.
        /// </summary>
        static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// Serializes request bodies and reads responses; case-insensitive matching lets response
        /// fields bind whatever their letter case.
        /// </summary>
        static readonly JsonSerializerOptions json = new() { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// One day's registration count, as returned by GetUserSignUpInfo.
        /// </summary>
        public class GetUserSignUpInfoM
        {
            public DateTime Date { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// One day of visit statistics, grouped by device and then by page, as returned by
        /// GetVisit.
        /// </summary>
        public class GetVisitM
        {
            public DateTime Date { get; set; }
            public List<VisitPlatformM> Platform { get; set; } = new();
        }

        public class VisitPlatformM
        {
            public string Device { get; set; }
            public List<VisitPageM> Page { get; set; } = new();
        }

        public class VisitPageM
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// Plain concatenation with no separator added, so path is written without a leading slash.
        /// </summary>
        static string Url(string path) => Global.ApiUrl + path;

        /// <summary>
        /// Builds the failure shape callers expect: success false and a reason in message.content.
        /// </summary>
        static API<T> Fail<T>(string content) => new() { success = false, message = new() { content = content } };

        static async Task<API<T>> Send<T>(HttpMethod method, string path, object body = null)
        {
            try
            {
                using var req = new HttpRequestMessage(method, Url(path));
                // With no body, the request carries no content, which is how Get works.
                if (body != null)
                {
                    // An HttpContent body, such as UploadWatermark's multipart form, is sent as
                    // is; any other object is serialized to JSON.
                    req.Content = body as HttpContent ?? JsonContent.Create(body, options: json);
                }
                // The status code is not checked. An error response is still parsed as API<T>, and
                // a body that is not JSON of that shape throws into the catch below.
                using var res = await http.SendAsync(req);
                var api = await res.Content.ReadFromJsonAsync<API<T>>(json);
                // Null here means the body was the JSON literal null.
                if (api == null)
                {
                    return Fail<T>("服务器无响应");
                }
                // Makes sure every failure carries a message, so callers can show message.content
                // without a null check.
                if (!api.success && string.IsNullOrEmpty(api.message?.content))
                {
                    api.message = new() { content = "请求失败" };
                }
                return api;
            }
            catch (Exception ex)
            {
                // Covers connection errors, timeouts and unreadable responses alike.
                return Fail<T>("网络错误：" + ex.Message);
            }
        }

        static Task<API<T>> Get<T>(string path) => Send<T>(HttpMethod.Get, path);

        static Task<API<T>> Post<T>(string path, object body) => Send<T>(HttpMethod.Post, path, body);

        /// <summary>
        /// Null becomes empty, so an absent value is sent as an empty parameter, e.g. "userId=".
        /// </summary>
        static string Q(string s) => Uri.EscapeDataString(s ?? "");

        /// <summary>UTF-8 的 MD5，小写十六进制</summary>
        public string GetMD5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text ?? "")));

        /// <summary>
        /// Null or empty stays empty rather than being hashed. Empty password fields, such as a
        /// reset in UpdateUserInfo, therefore reach the server as "".
        /// </summary>
        string Hashed(string password) => string.IsNullOrEmpty(password) ? "" : GetMD5(password);

        /// <summary>
        /// When isHashed is true, password is already the MD5, as ReLogin passes it from local
        /// storage.
        /// </summary>
        public async Task<API<WMLoginModel>> LoginIn(string userName, string password, bool isHashed)
        {
            var res = await Post<WMLoginChildModel>("user/login", new { UserName = userName, Password = isHashed ? password : Hashed(password) });
            // The wrapper's data is non-null even on failure; the user record is data.data, which
            // is what ReLogin checks.
            return new API<WMLoginModel>
            {
                success = res.success,
                message = res.message,
                data = new WMLoginModel { data = res.data, Message = res.message?.content ?? "" }
            };
        }

        /// <summary>
        /// Asks the server to send a verification code to email; Register, UpdateUserInfo and
        /// DeleteAccount take that code.
        /// </summary>
        public Task<API<string>> SendMail(string email) => Post<string>("mail/send", new { Email = email });

        /// <summary>
        /// Only these fields are sent, with PASSWORD replaced by its hash.
        /// </summary>
        public Task<API<WMSysUser>> Register(WMSysUser info) => Post<WMSysUser>("user/register", new
        {
            info.PK_ID, info.DISPLAY_NAME, info.USER_NAME, PASSWORD = Hashed(info.PASSWORD), info.Code
        });

        /// <summary>info.PASSWORD 为原密码（重置时为空，凭 info.Code 验证）</summary>
        public Task<API<WMSysUser>> UpdateUserInfo(WMSysUser info, string newPassword) => Post<WMSysUser>("user/update", new
        {
            Info = new { info.PK_ID, info.DISPLAY_NAME, info.USER_NAME, PASSWORD = Hashed(info.PASSWORD), info.Code },
            NewPassword = Hashed(newPassword)
        });

        /// <summary>
        /// Both the hashed password and the emailed code go to the server.
        /// </summary>
        public Task<API<bool>> DeleteAccount(string userName, string password, string code) =>
            Post<bool>("user/delete", new { UserName = userName, Password = Hashed(password), Code = code });

        /// <summary>userId 为空时返回全部模板；失败时返回空列表</summary>
        public async Task<List<WMZipedTemplate>> GetWatermarks(string userId, int page, int pageSize, string sort)
        {
            // The templates endpoint returns a bare list, not an API wrapper, so Send is not used.
            try
            {
                // A JSON null body also becomes an empty list, so callers never get null.
                return await http.GetFromJsonAsync<List<WMZipedTemplate>>(Url($"templates?userId={Q(userId)}&page={page}&pageSize={pageSize}&sort={Q(sort)}"), json) ?? new();
            }
            catch (Exception)
            {
                return new();
            }
        }

        /// <summary>
        /// Unlike GetWatermarks, this endpoint returns the API wrapper.
        /// </summary>
        public Task<API<List<WMZipedTemplate>>> GetILike(string userId) => Get<List<WMZipedTemplate>>("likes?userId=" + Q(userId));

        public Task<API<bool>> AddILike(string userId, string watermarkId) =>
            Post<bool>("likes/add", new { UserId = userId, WatermarkId = watermarkId });

        public Task<API<bool>> DeleteILike(string userId, string watermarkId) =>
            Post<bool>("likes/delete", new { UserId = userId, WatermarkId = watermarkId });

        /// <summary>
        /// The data is a list of ids of the users this user is subscribed to.
        /// </summary>
        public Task<API<List<string>>> GetISubscribed(string userId) => Get<List<string>>("subscriptions?userId=" + Q(userId));

        /// <summary>再次订阅同一设计者即取消订阅</summary>
        public Task<API<bool>> SubscribeUser(string userId, string targetUserId) =>
            Post<bool>("subscriptions/toggle", new { UserId = userId, TargetUserId = targetUserId });

        /// <summary>上架/下架自己的模板</summary>
        public Task<API<bool>> TakeOffOnWatermark(string userId, string watermarkId) =>
            Post<bool>("templates/visible", new { UserId = userId, WatermarkId = watermarkId });

        /// <summary>管理员上架/下架</summary>
        public Task<API<bool>> TakeOffWatermark(string watermarkId) =>
            Post<bool>("templates/takeoff", new { WatermarkId = watermarkId });

        /// <summary>(模板是否已存在, 是否属于该用户)；失败时 (false, false)</summary>
        public async Task<(bool, bool)> TemplateExists(string watermarkId, string userId)
        {
            try
            {
                // The body is read as raw JSON and only the "exists" and "owned" booleans are
                // used.
                var r = await http.GetFromJsonAsync<JsonElement>(Url($"templates/exists?id={Q(watermarkId)}&userId={Q(userId)}"), json);
                // A missing or non-boolean property throws and yields (false, false), the same as
                // a network failure.
                return (r.GetProperty("exists").GetBoolean(), r.GetProperty("owned").GetBoolean());
            }
            catch (Exception)
            {
                return (false, false);
            }
        }

        /// <summary>
        /// TemplatesFolder is used as a prefix with no separator added, as elsewhere in Global.
        /// </summary>
        public bool FolderExists(string watermarkId) => Directory.Exists(Global.AppPath.TemplatesFolder + watermarkId);

        /// <summary>
        /// 下载模板：zip 存到 MarketFolder，解压到 TemplatesFolder/id/，版本号取服务器的
        /// </summary>
        public async Task<bool> Download(string watermarkId, string userId)
        {
            try
            {
                using var res = await http.GetAsync(Url($"templates/download?id={Q(watermarkId)}&userId={Q(userId)}"));
                // A non-success status returns false before any file is written.
                if (!res.IsSuccessStatusCode)
                {
                    return false;
                }
                // The downloaded zip is kept in MarketFolder next to other downloads.
                var zip = Global.AppPath.MarketFolder + watermarkId + ".zip";
                await File.WriteAllBytesAsync(zip, await res.Content.ReadAsByteArrayAsync());
                var folder = Global.AppPath.TemplatesFolder + watermarkId;
                // Overwrite is on, so files in the zip replace existing ones; files not in the zip
                // stay in the folder.
                ZipFile.ExtractToDirectory(zip, folder, true);
                var config = Path.Combine(folder, "config.json");
                // Requires config.json inside the zip; if it is missing or unreadable, the
                // exception makes Download return false.
                var canvas = Global.ReadConfigFromPath(config);
                // The server's version header overrides the version in the zip. If the header is
                // absent or not an integer, the config is still rewritten with its own version.
                if (res.Headers.TryGetValues("X-Template-Version", out var v) && int.TryParse(v.First(), out var version))
                {
                    canvas.Version = version;
                }
                await File.WriteAllTextAsync(config, Global.CanvasSerialize(canvas));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 把 TemplatesFolder/id/ 压缩为 TemplatesFolder/id.zip 并以当前用户上传；data=false 表示预览图生成失败
        /// </summary>
        public async Task<API<bool>> UploadWatermark(string id, string name, int coin, string desc, string tags)
        {
            try
            {
                // The zip sits beside the template folder, not inside it, so it is not packed into
                // itself.
                var zip = Global.AppPath.TemplatesFolder + id + ".zip";
                // The existing zip is removed first, because CreateFromDirectory throws if the
                // target file exists.
                File.Delete(zip);
                ZipFile.CreateFromDirectory(Global.AppPath.TemplatesFolder + id, zip);
                // Form field names are what the upload endpoint reads; the zip goes as a file part
                // named id.zip.
                var form = new MultipartFormDataContent
                {
                    { new StringContent(id ?? ""), "id" },
                    { new StringContent(Global.CurrentUser.ID ?? ""), "userId" },
                    { new StringContent(name ?? ""), "name" },
                    { new StringContent(coin.ToString()), "coin" },
                    { new StringContent(desc ?? ""), "desc" },
                    { new StringContent(tags ?? ""), "tags" },
                    { new ByteArrayContent(await File.ReadAllBytesAsync(zip)), "file", id + ".zip" }
                };
                // The form passes through Send unchanged as HttpContent, so the response is parsed
                // like any other API call.
                return await Post<bool>("templates/upload", form);
            }
            catch (Exception ex)
            {
                // Zip or file errors end here. Network errors are handled inside Send and come
                // back as its own failure.
                return Fail<bool>("上传失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Null is sent as an empty list, because a null body would send no content at all.
        /// </summary>
        public Task<API<Dictionary<string, int>>> GetVersions(List<string> ids) => Post<Dictionary<string, int>>("templates/versions", ids ?? new());

        /// <summary>
        /// Page and device go as enum names, e.g. "Preview" and "Android".
        /// </summary>
        public Task<API<bool>> PageVisitRecord(ProgramPage page, DeviceType device) =>
            Post<bool>("visits", new { Page = page.ToString(), Device = device.ToString() });

        /// <summary>每天的注册数；month 为 null 时为全年</summary>
        public Task<API<List<GetUserSignUpInfoM>>> GetUserSignUpInfo(string key, int? month) =>
            Get<List<GetUserSignUpInfoM>>($"stats/signups?key={Q(key)}" + (month == null ? "" : "&month=" + month));

        /// <summary>每天各设备、各页面的访问数；month 为 null 时为全年</summary>
        public Task<API<List<GetVisitM>>> GetVisit(string key, int? month) =>
            Get<List<GetVisitM>>($"stats/visits?key={Q(key)}" + (month == null ? "" : "&month=" + month));
    }
}

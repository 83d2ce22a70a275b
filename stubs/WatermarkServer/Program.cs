// Stand-in for the app's online server: one endpoint per APIHelper call, the preview images (Global.GetSrc)
// and the app release (update check and download). No mail leaves this machine: codes go to the console and
// to <data>/mail/<address>.txt. Start: dotnet run --project stubs/WatermarkServer --urls http://127.0.0.1:5200
using System.IO.Compression;
using Watermark.Shared.Models;

namespace WatermarkServer
{
    public record LoginReq(string UserName, string Password);
    public record MailReq(string Email);
    public record UpdateReq(WMSysUser Info, string NewPassword);
    public record DeleteReq(string UserName, string Password, string Code);
    public record PairReq(string UserId, string WatermarkId);
    public record SubscribeReq(string UserId, string TargetUserId);
    public record VisitReq(string Page, string Device);

    public static class Program
    {
        public static void Main(string[] args)
        {
            var dir = Store.PrepareFolder(null);
            // This process has Global to itself: the renderer reads uploaded templates from <data>/render/Templates/.
            Global.AppPath.Root = Path.Combine(dir, "render");
            Create(args, dir).Run();
        }

        static object Ok(object data) => new { success = true, data };

        // No data member on failure: the app reads it into value types too.
        static object Fail(string content) => new { success = false, message = new { content } };

        static object UserData(UserRec u) => new { u.ID, u.USER_NAME, u.DISPLAY_NAME, u.IMG, u.COINS, u.EXPIRE_DATE };

        public static WebApplication Create(string[] args, string dataDir = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5200");
            }
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            var db = new Store(Store.PrepareFolder(dataDir));
            Console.WriteLine("Server stand-in data: " + db.Dir);

            // Account
            app.MapPost("mail/send", (MailReq r) =>
            {
                lock (db)
                {
                    if (string.IsNullOrEmpty(r.Email)) return Fail("邮箱不能为空");
                    db.NewMailCode(r.Email);
                    db.Save();
                    return Ok("发送成功");
                }
            });
            app.MapPost("user/login", (LoginReq r) =>
            {
                lock (db)
                {
                    var u = db.Users.FirstOrDefault(x => x.USER_NAME == r.UserName);
                    if (u == null || u.PasswordHash != Store.Hash(r.Password)) return Fail("用户名或密码错误");
                    return Ok(UserData(u));
                }
            });
            app.MapPost("user/register", (WMSysUser r) =>
            {
                lock (db)
                {
                    if (string.IsNullOrEmpty(r.USER_NAME) || string.IsNullOrEmpty(r.PASSWORD)) return Fail("邮箱和密码不能为空");
                    if (db.Users.Any(x => x.USER_NAME == r.USER_NAME)) return Fail("该邮箱已注册");
                    if (!db.UseMailCode(r.USER_NAME, r.Code)) return Fail("验证码错误或已过期");
                    var u = new UserRec
                    {
                        ID = Guid.NewGuid().ToString().ToUpper(), USER_NAME = r.USER_NAME, DISPLAY_NAME = r.DISPLAY_NAME ?? "",
                        PasswordHash = Store.Hash(r.PASSWORD)
                    };
                    db.Users.Add(u);
                    db.SignUps.Add(new SignUpRec { UserId = u.ID, Date = DateTime.Now });
                    db.Save();
                    return Ok(UserData(u));
                }
            });
            app.MapPost("user/update", (UpdateReq r) =>
            {
                lock (db)
                {
                    var u = db.Users.FirstOrDefault(x => x.USER_NAME == r.Info?.USER_NAME);
                    if (u == null) return Fail("用户不存在");
                    // Reset: a mailed code; change: the old password.
                    var allowed = (!string.IsNullOrEmpty(r.Info.Code) && db.UseMailCode(u.USER_NAME, r.Info.Code))
                        || (!string.IsNullOrEmpty(r.Info.PASSWORD) && Store.Hash(r.Info.PASSWORD) == u.PasswordHash);
                    if (!allowed) return Fail("验证码或原密码错误");
                    if (!string.IsNullOrEmpty(r.NewPassword)) u.PasswordHash = Store.Hash(r.NewPassword);
                    if (!string.IsNullOrEmpty(r.Info.DISPLAY_NAME)) u.DISPLAY_NAME = r.Info.DISPLAY_NAME;
                    db.Save();
                    return Ok(UserData(u));
                }
            });
            app.MapPost("user/delete", (DeleteReq r) =>
            {
                lock (db)
                {
                    var u = db.Users.FirstOrDefault(x => x.USER_NAME == r.UserName);
                    if (u == null || u.PasswordHash != Store.Hash(r.Password)) return Fail("用户名或密码错误");
                    if (!db.UseMailCode(u.USER_NAME, r.Code)) return Fail("验证码错误或已过期");
                    db.Users.Remove(u);
                    db.Likes.RemoveAll(x => x.UserId == u.ID);
                    db.Subscriptions.RemoveAll(x => x.UserId == u.ID);
                    db.Save();
                    return Ok(true);
                }
            });

            // Templates, favourites, subscriptions
            app.MapGet("templates", (string userId, int page, int pageSize, string sort) =>
            {
                lock (db)
                {
                    var list = db.Templates.Where(x => string.IsNullOrEmpty(userId) || x.UserId == userId);
                    list = sort == "timeDesc" ? list.OrderByDescending(x => x.DateTimeCreated)
                        : sort == "countDesc" ? list.OrderByDescending(x => x.DownloadTimes) : list;
                    return list.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize).ToList();
                }
            });
            app.MapGet("templates/exists", (string id, string userId) =>
            {
                lock (db)
                {
                    var t = db.Templates.FirstOrDefault(x => x.WatermarkId == id);
                    return new { exists = t != null, owned = t != null && t.UserId == userId };
                }
            });
            app.MapPost("templates/versions", (List<string> ids) =>
            {
                lock (db)
                {
                    return Ok(db.Templates.Where(x => ids.Contains(x.WatermarkId)).ToDictionary(x => x.WatermarkId, x => x.Version));
                }
            });
            app.MapGet("templates/download", (string id, HttpResponse res) =>
            {
                lock (db)
                {
                    var t = db.Templates.FirstOrDefault(x => x.WatermarkId == id);
                    if (t == null || !File.Exists(db.P("templates", id + ".zip"))) return Results.NotFound();
                    t.DownloadTimes++;
                    db.Save();
                    res.Headers["X-Template-Version"] = t.Version.ToString();
                    return Results.File(File.ReadAllBytes(db.P("templates", id + ".zip")), "application/zip", id + ".zip");
                }
            });
            app.MapPost("templates/upload", async (HttpRequest req) =>
            {
                var form = await req.ReadFormAsync();
                string id = form["id"], userId = form["userId"];
                var file = form.Files["file"];
                if (string.IsNullOrEmpty(id) || file == null) return Fail("上传内容不完整");
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                WMCanvas canvas;
                lock (db)
                {
                    var u = db.Users.FirstOrDefault(x => x.ID == userId);
                    if (u == null) return Fail("请先登录");
                    var t = db.Templates.FirstOrDefault(x => x.WatermarkId == id);
                    if (t != null && t.UserId != userId) return Fail("不能覆盖不是自己所有的模板");
                    try
                    {
                        canvas = ReadCanvas(ms.ToArray());
                    }
                    catch (Exception ex)
                    {
                        return Fail("模板文件无效：" + ex.Message);
                    }
                    if (t == null)
                    {
                        t = new TemplateRec { WatermarkId = id, UserId = userId, DateTimeCreated = DateTime.Now };
                        db.Templates.Add(t);
                    }
                    t.Version++;
                    t.Name = form["name"].ToString();
                    t.Desc = form["desc"].ToString();
                    t.Coin = int.TryParse(form["coin"], out var coin) ? coin : 0;
                    t.Tags = form["tags"].ToString().Split([',', '，', ';', '；', ' '], StringSplitOptions.RemoveEmptyEntries).ToList();
                    t.CanvasType = (int)canvas.CanvasType;
                    t.UserDisplayName = u.DISPLAY_NAME ?? "";
                    t.Visible = true;
                    t.Recommend = false;
                    Directory.CreateDirectory(db.P("templates"));
                    File.WriteAllBytes(db.P("templates", id + ".zip"), ms.ToArray());
                    db.Save();
                }
                // data=false: the template is stored but its preview could not be made.
                return Ok(await RenderPreview(db, id, ms.ToArray(), canvas));
            });
            // The owner shows or hides a template; the admin's take-off does the same without the owner check.
            object ToggleVisible(PairReq r, bool ownerOnly)
            {
                lock (db)
                {
                    var t = db.Templates.FirstOrDefault(x => x.WatermarkId == r.WatermarkId);
                    if (t == null) return Fail("模板不存在");
                    if (ownerOnly && t.UserId != r.UserId) return Fail("不是模板的所有者");
                    t.Visible = !t.Visible;
                    db.Save();
                    return Ok(true);
                }
            }
            app.MapPost("templates/visible", (PairReq r) => ToggleVisible(r, true));
            app.MapPost("templates/takeoff", (PairReq r) => ToggleVisible(r, false));
            app.MapGet("preview/{id}", (string id) =>
            {
                var f = db.P("previews", id + ".jpg");
                return File.Exists(f) ? Results.File(f, "image/jpeg") : Results.NotFound();
            });
            app.MapGet("likes", (string userId) =>
            {
                lock (db)
                {
                    var ids = db.Likes.Where(x => x.UserId == userId).Select(x => x.WatermarkId).ToList();
                    return Ok(db.Templates.Where(x => ids.Contains(x.WatermarkId)).ToList());
                }
            });
            app.MapPost("likes/add", (PairReq r) =>
            {
                lock (db)
                {
                    if (!db.Likes.Any(x => x.UserId == r.UserId && x.WatermarkId == r.WatermarkId))
                    {
                        db.Likes.Add(new LikeRec { UserId = r.UserId, WatermarkId = r.WatermarkId });
                        db.Save();
                    }
                    return Ok(true);
                }
            });
            app.MapPost("likes/delete", (PairReq r) =>
            {
                lock (db)
                {
                    db.Likes.RemoveAll(x => x.UserId == r.UserId && x.WatermarkId == r.WatermarkId);
                    db.Save();
                    return Ok(true);
                }
            });
            app.MapGet("subscriptions", (string userId) =>
            {
                lock (db)
                {
                    return Ok(db.Subscriptions.Where(x => x.UserId == userId).Select(x => x.TargetUserId).ToList());
                }
            });
            // There is no unsubscribe call in the app: a second subscribe undoes the first.
            app.MapPost("subscriptions/toggle", (SubscribeReq r) =>
            {
                lock (db)
                {
                    if (db.Subscriptions.RemoveAll(x => x.UserId == r.UserId && x.TargetUserId == r.TargetUserId) == 0)
                    {
                        db.Subscriptions.Add(new SubscriptionRec { UserId = r.UserId, TargetUserId = r.TargetUserId });
                    }
                    db.Save();
                    return Ok(true);
                }
            });

            // Statistics
            app.MapPost("visits", (VisitReq r) =>
            {
                lock (db)
                {
                    var v = db.Visits.FirstOrDefault(x => x.Day == DateTime.Today && x.Device == r.Device && x.Page == r.Page);
                    if (v == null)
                    {
                        db.Visits.Add(v = new VisitRec { Day = DateTime.Today, Device = r.Device, Page = r.Page });
                    }
                    v.Count++;
                    db.Save();
                    return Ok(true);
                }
            });
            // Every day of the month (or of each month of the year so far), zero days included.
            app.MapGet("stats/signups", (int? month) =>
            {
                lock (db)
                {
                    var year = DateTime.Today.Year;
                    int[] months = month.HasValue ? [month.Value] : Enumerable.Range(1, DateTime.Today.Month).ToArray();
                    var days = months.SelectMany(m => Enumerable.Range(1, DateTime.DaysInMonth(year, m)).Select(d => new DateTime(year, m, d)));
                    return Ok(days.Select(d => new { Date = d, Count = db.SignUps.Count(x => x.Date.Date == d) }).ToList());
                }
            });
            // Each returned day lists every (device, page) pair of the range, so the app's stacked series line up.
            app.MapGet("stats/visits", (int? month) =>
            {
                lock (db)
                {
                    var inRange = db.Visits.Where(x => x.Day.Year == DateTime.Today.Year && (month == null || x.Day.Month == month)).ToList();
                    var devices = inRange.GroupBy(x => x.Device).Select(g => (Device: g.Key, Pages: g.Select(x => x.Page).Distinct().ToList())).ToList();
                    return Ok(inRange.Select(x => x.Day).Distinct().OrderBy(d => d).Select(d => new
                    {
                        Date = d,
                        Platform = devices.Select(p => new
                        {
                            p.Device,
                            Page = p.Pages.Select(n => new { Name = n, Count = inRange.Where(x => x.Day == d && x.Device == p.Device && x.Page == n).Sum(x => x.Count) })
                        })
                    }).ToList());
                }
            });

            // App release: the update check and the package download.
            app.MapGet("app/latest", (string name, HttpRequest req) =>
            {
                var r = db.Releases.FirstOrDefault(x => x.Name == name);
                if (r == null) return Fail("没有该应用的版本");
                return Ok(new { r.Version, r.Message, Url = $"{req.Scheme}://{req.Host}/app/package?name={Uri.EscapeDataString(name)}" });
            });
            app.MapGet("app/package", (string name) =>
            {
                var r = db.Releases.FirstOrDefault(x => x.Name == name);
                var f = r == null ? null : db.P("app", r.Package);
                return f != null && File.Exists(f) ? Results.File(f, "application/octet-stream", r.Package) : Results.NotFound();
            });
            return app;
        }

        // The market preview (Global.GetSrc) is rendered with the app's own renderer and the sample EXIF data;
        // the renderer reads the template's files from Global.AppPath.TemplatesFolder/<id>/.
        static async Task<bool> RenderPreview(Store db, string id, byte[] zip, WMCanvas canvas)
        {
            try
            {
                var folder = Global.AppPath.TemplatesFolder + id;
                using (var archive = new ZipArchive(new MemoryStream(zip)))
                {
                    archive.ExtractToDirectory(folder, true);
                }
                canvas.ID = id;
                canvas.Path = null;
                canvas.Exif[id] = ExifHelper.DefaultMeta;
                canvas.Children.ForEach(c => canvas.Exif[c.ID] = ExifHelper.DefaultMeta);
                var bytes = await new WatermarkHelper().GenerationAsync(canvas, null, true, true);
                Directory.CreateDirectory(db.P("previews"));
                await File.WriteAllBytesAsync(db.P("previews", id + ".jpg"), bytes);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("preview of " + id + " failed: " + ex.Message);
                return false;
            }
        }

        static WMCanvas ReadCanvas(byte[] zip)
        {
            using var archive = new ZipArchive(new MemoryStream(zip));
            using var reader = new StreamReader(archive.GetEntry("config.json").Open());
            return Global.ReadConfig(reader.ReadToEnd());
        }
    }
}

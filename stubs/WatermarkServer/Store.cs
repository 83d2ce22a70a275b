// Stand-in for the app's online server: its state, kept as JSON files (plus zips, previews, mail codes and
// the app package) in the data folder that WATERMARK_SERVER_DATA names.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace WatermarkServer
{
    public class UserRec
    {
        public string ID { get; set; }
        public string USER_NAME { get; set; }
        public string DISPLAY_NAME { get; set; }
        public string PasswordHash { get; set; }
        public string IMG { get; set; } = "";
        public int COINS { get; set; }
        public DateTime? EXPIRE_DATE { get; set; }
    }

    public class MailCodeRec
    {
        public string Email { get; set; }
        public string Code { get; set; }
        public DateTime Expires { get; set; }
    }

    // Property names follow WMZipedTemplate, so a record is sent to the app as it is.
    public class TemplateRec
    {
        public string WatermarkId { get; set; }
        public string UserId { get; set; }
        public string UserDisplayName { get; set; } = "";
        public string Name { get; set; } = "";
        public string Desc { get; set; } = "";
        public List<string> Tags { get; set; } = new();
        public int Coin { get; set; }
        public int CanvasType { get; set; }
        public int Version { get; set; }
        public bool Visible { get; set; }
        public bool Recommend { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public int DownloadTimes { get; set; }
    }

    public class LikeRec
    {
        public string UserId { get; set; }
        public string WatermarkId { get; set; }
    }

    public class SubscriptionRec
    {
        public string UserId { get; set; }
        public string TargetUserId { get; set; }
    }

    public class VisitRec
    {
        public DateTime Day { get; set; }
        public string Device { get; set; }
        public string Page { get; set; }
        public int Count { get; set; }
    }

    public class SignUpRec
    {
        public string UserId { get; set; }
        public DateTime Date { get; set; }
    }

    public class ReleaseRec
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Message { get; set; }
        public string Package { get; set; }
    }

    public class Store
    {
        static readonly JsonSerializerOptions Json = new() { WriteIndented = true, ReadCommentHandling = JsonCommentHandling.Skip };

        public string Dir { get; }
        public List<UserRec> Users { get; }
        public List<MailCodeRec> MailCodes { get; }
        public List<TemplateRec> Templates { get; }
        public List<LikeRec> Likes { get; }
        public List<SubscriptionRec> Subscriptions { get; }
        public List<VisitRec> Visits { get; }
        public List<SignUpRec> SignUps { get; }
        public List<ReleaseRec> Releases { get; }

        public Store(string dir)
        {
            Dir = dir;
            Users = Load<UserRec>("users.json");
            MailCodes = Load<MailCodeRec>("mailcodes.json");
            Templates = Load<TemplateRec>("templates.json");
            Likes = Load<LikeRec>("likes.json");
            Subscriptions = Load<SubscriptionRec>("subscriptions.json");
            Visits = Load<VisitRec>("visits.json");
            SignUps = Load<SignUpRec>("signups.json");
            Releases = Load<ReleaseRec>("releases.json");
        }

        public string P(params string[] parts) => Path.Combine([Dir, .. parts]);

        List<T> Load<T>(string file) =>
            File.Exists(P(file)) ? JsonSerializer.Deserialize<List<T>>(File.ReadAllText(P(file)), Json) : new List<T>();

        public void Save()
        {
            Write("users.json", Users);
            Write("mailcodes.json", MailCodes);
            Write("templates.json", Templates);
            Write("likes.json", Likes);
            Write("subscriptions.json", Subscriptions);
            Write("visits.json", Visits);
            Write("signups.json", SignUps);
            Write("releases.json", Releases);
        }

        void Write(string file, object list) =>
            File.WriteAllText(P(file), "// Stand-in data of the app's online server.\n" + JsonSerializer.Serialize(list, Json));

        // The app sends MD5 hex (APIHelper.GetMD5); the server keeps a SHA-256 of it.
        public static string Hash(string md5) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("wm-stand-in:" + md5)));

        public string NewMailCode(string email)
        {
            var code = Random.Shared.Next(100000, 1000000).ToString();
            MailCodes.RemoveAll(x => x.Email == email);
            MailCodes.Add(new MailCodeRec { Email = email, Code = code, Expires = DateTime.Now.AddMinutes(10) });
            Directory.CreateDirectory(P("mail"));
            File.WriteAllText(P("mail", email + ".txt"), code);
            Console.WriteLine($"[mail stand-in] code for {email}: {code}");
            return code;
        }

        public bool UseMailCode(string email, string code)
        {
            var c = MailCodes.FirstOrDefault(x => x.Email == email && x.Code == code && x.Expires > DateTime.Now);
            if (c != null)
            {
                MailCodes.Remove(c);
            }
            return c != null;
        }

        // A folder with no files yet gets a copy of the seed that ships next to the binaries.
        public static string PrepareFolder(string dir)
        {
            if (string.IsNullOrEmpty(dir))
            {
                dir = Environment.GetEnvironmentVariable("WATERMARK_SERVER_DATA");
            }
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Path.GetTempPath(), "watermark-server-data");
            }
            if (!Directory.Exists(dir) || !Directory.EnumerateFileSystemEntries(dir).Any())
            {
                var seed = Path.Combine(AppContext.BaseDirectory, "WatermarkServerSeed");
                foreach (var f in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(dir, Path.GetRelativePath(seed, f));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(f, target);
                }
            }
            return dir;
        }
    }
}

using Bunit;
using Microsoft.AspNetCore.Builder;
using Watermark.Andorid;
using Watermark.Shared.Models;

namespace Watermark.Tests
{
    // APIHelper against the server stand-in, started in this process on a free loopback port.
    [Collection("Global")]
    public class ApiTests : IAsyncLifetime
    {
        /// <summary>
        /// These ids are expected in the seed that gets copied into the new data folder. They must
        /// exist there, because the tests like, subscribe to and download them without uploading
        /// them first.
        /// </summary>
        const string SeedSingle = "3F9A6C2E1B7D4E58A0C4D2B6E8F1A305";
        const string SeedOwner = "5B0E3C8A-1D2F-4A6B-9C7E-0F1A2B3C4D5E";
        /// <summary>
        /// The folder does not exist yet, so Store.PrepareFolder fills it with a fresh copy of the
        /// seed, and no test sees another test's accounts or uploads.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "wm-server-" + Guid.NewGuid().ToString("N"));
        readonly APIHelper api = new();
        WebApplication server;

        public async Task InitializeAsync()
        {
            // Create does not set Global.AppPath.Root the way Main does, so the in-process server
            // extracts previews into this same TemplatesFolder that the client uses.
            Global.AppPath.Root = Path.Combine(Path.GetTempPath(), "wm-home-" + Guid.NewGuid().ToString("N"));
            // Port 0 lets the OS pick a free port, and passing urls stops Create from falling back
            // to its fixed 5200.
            server = WatermarkServer.Program.Create(["--urls", "http://127.0.0.1:0"], data);
            await server.StartAsync();
            // The real bound address is only known after StartAsync, once the port has been
            // assigned.
            Global.ApiUrl = server.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await server.DisposeAsync();
            Global.ApiUrl = null;
            Global.CurrentUser = null;
        }

        /// <summary>
        /// NewMailCode replaces any earlier code for the address and writes the new one to this
        /// file, so the file holds the one code that can still be used.
        /// </summary>
        string MailCode(string mail) => File.ReadAllText(Path.Combine(data, "mail", mail + ".txt"));

        async Task<WMSysUser> SignUp(string mail)
        {
            Assert.True((await api.SendMail(mail)).success);
            var reg = await api.Register(new WMSysUser { USER_NAME = mail, DISPLAY_NAME = "测试", PASSWORD = "password123", Code = MailCode(mail) });
            Assert.True(reg.success, reg.message?.content);
            return reg.data;
        }

        [Fact]
        public async Task RegisterLoginAndDeleteAccount()
        {
            var user = await SignUp("tester@example.com");

            // The password is sent plain with false and as its MD5 with true, and both must log
            // in.
            var login = await api.LoginIn("tester@example.com", "password123", false);
            Assert.True(login.success);
            Assert.Equal(user.ID, login.data.data.ID);
            Assert.True((await api.LoginIn("tester@example.com", api.GetMD5("password123"), true)).success);

            var wrong = await api.LoginIn("tester@example.com", "wrong-password", false);
            Assert.False(wrong.success);
            Assert.False(string.IsNullOrEmpty(wrong.message?.content));

            // Registering used up the first code, so deleting the account needs a new one.
            await api.SendMail("tester@example.com");
            Assert.True((await api.DeleteAccount("tester@example.com", "password123", MailCode("tester@example.com"))).success);
            var gone = await api.LoginIn("tester@example.com", "password123", false);
            Assert.False(gone.success);
            // The server sends no data on failure, yet this assert expects LoginIn's result to
            // carry a message in data.Message.
            Assert.False(string.IsNullOrEmpty(gone.data.Message));
        }

        [Fact]
        public async Task UploadedTemplateIsListedDownloadableAndPreviewed()
        {
            var user = await SignUp("designer@example.com");
            // UploadWatermark takes no user id, so the current user is set here, and the server
            // rejects ids it does not know.
            Global.CurrentUser = new WMLoginChildModel { ID = user.ID };
            var canvas = new WMCanvas { Name = "我的模板" };
            canvas.Children.Add(new WMContainer { Controls = [new WMText { Exifs = [new WMExif { Value = "Model" }] }] });
            // Upload reads the template from the app's templates folder, so the config is written
            // where a designed template would be.
            var dir = Global.AppPath.TemplatesFolder + canvas.ID;
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "config.json"), Global.CanvasSerialize(canvas));

            var up = await api.UploadWatermark(canvas.ID, "我的模板", 0, "描述", "街拍,黑白");
            Assert.True(up.success, up.message?.content);
            // A true data value means the server also rendered the preview that GetSrc serves
            // next.
            Assert.True(up.data);
            var mine = Assert.Single(await api.GetWatermarks(user.ID, 1, 100, "countDesc"));
            Assert.Equal(canvas.ID, mine.WatermarkId);
            Assert.Equal(["街拍", "黑白"], mine.Tags);
            Assert.Equal((true, true), await api.TemplateExists(canvas.ID, user.ID));
            using var http = new HttpClient();
            var preview = await http.GetAsync(Global.GetSrc(canvas.ID));
            Assert.Equal("image/jpeg", preview.Content.Headers.ContentType?.MediaType);

            // A second upload by the same owner raises Version from 1 to 2. The "unknown" id is
            // missing from the dictionary, because only stored ids are returned.
            Assert.True((await api.UploadWatermark(canvas.ID, "我的模板", 0, "第二版", "")).success);
            Assert.Equal(2, (await api.GetVersions([canvas.ID, "unknown"])).data.Single(x => x.Key == canvas.ID).Value);
            // This removes the folder shared with the server's preview extraction, so FolderExists
            // can only pass if Download creates it again.
            Directory.Delete(dir, true);
            Assert.True(await api.Download(canvas.ID, user.ID));
            Assert.True(api.FolderExists(canvas.ID));
            // The version is read back from the downloaded config, and it must be 2, the server's
            // count after two uploads.
            Assert.Equal(2, Global.ReadConfigFromPath(Path.Combine(dir, "config.json")).Version);
        }

        [Fact]
        public async Task LikesSubscriptionsAndStartDownload()
        {
            var user = await SignUp("fan@example.com");
            await api.AddILike(user.ID, SeedSingle);
            Assert.Equal(SeedSingle, Assert.Single((await api.GetILike(user.ID)).data).WatermarkId);
            await api.DeleteILike(user.ID, SeedSingle);
            Assert.Empty((await api.GetILike(user.ID)).data);

            await api.SubscribeUser(user.ID, SeedOwner);
            Assert.Equal([SeedOwner], (await api.GetISubscribed(user.ID)).data);

            // no local template yet: the recommended ones are downloaded first
            await Global.InitTemplateMarket(api);
            Assert.Equal(2, GlobalCache.DownloadedTemplates.Count);
            Assert.Contains(GlobalCache.DownloadedTemplates, t => t.WatermarkId == SeedSingle && t.WMCanvas.Version == 1);
        }

        [Fact]
        public async Task MarketDownloadIsListedOnTheHomeTab()
        {
            var user = await SignUp("market@example.com");
            Global.CurrentUser = new WMLoginChildModel { ID = user.ID };
            // The list is emptied so that a count above 0 can only come from the click below.
            GlobalCache.DownloadedTemplates = [];
            await using var ctx = new BunitContext();
            ctx.Services.AddWatermarkServices();
            // Loose mode gives default results for the JS calls the components make, instead of
            // failing the render.
            ctx.JSInterop.Mode = JSRuntimeMode.Loose;
            var cut = ctx.Render<Razor.Components.TemplatesMarket>();

            // The retry waits for the market to load its cards from the server, then clicks the
            // download button of the seeded card.
            cut.WaitForAssertion(() => cut.FindAll(".fullscreen-icon").First(c => c.TextContent.Contains("经典底边"))
                .QuerySelectorAll("button").First(b => b.QuerySelector(".mdi-download") != null).Click());
            // the download renders nothing in the market: wait for the list itself
            for (int i = 0; i < 100 && GlobalCache.DownloadedTemplates.Count == 0; i++) await Task.Delay(100);
            Assert.Equal(SeedSingle, Assert.Single(GlobalCache.DownloadedTemplates).WatermarkId);
        }

        [Fact]
        public async Task ServerDownGivesFailuresWithoutThrowing()
        {
            // After stopping, every call hits a closed port, and each one must return a failure
            // result or an empty value rather than throw.
            await server.StopAsync();
            var login = await api.LoginIn("tester@example.com", "password123", false);
            Assert.False(login.success);
            Assert.False(string.IsNullOrEmpty(login.message?.content));
            Assert.False((await api.SendMail("tester@example.com")).success);
            Assert.Empty(await api.GetWatermarks("", 1, 10, "countDesc"));
            Assert.False((await api.GetILike("u")).success);
            Assert.Equal((false, false), await api.TemplateExists(SeedSingle, "u"));
            Assert.False(await api.Download(SeedSingle, "u"));
            Assert.False((await api.UploadWatermark("missing", "", 0, "", "")).success);
            await Global.InitTemplateMarket(api);
            Assert.Empty(GlobalCache.DownloadedTemplates);
        }

        // 数据页：换月份后图表显示新选的月份
        [Fact]
        public async Task DashboardMonthSwitchShowsThatMonth()
        {
            await using var ctx = new BunitContext();
            Watermark.Andorid.MauiProgram.AddWatermarkServices(ctx.Services);
            ctx.JSInterop.Mode = JSRuntimeMode.Loose;
            var cut = ctx.Render<Watermark.Razor.BlazorPages.DailyLogRecord>();
            string[] Legend() => cut.FindAll(".mud-chart-legend-item").Select(e => e.TextContent.Trim()).ToArray();
            cut.WaitForAssertion(() => Assert.Contains(DateTime.Today.Month + "月", Legend()));

            // This is the next month, wrapping around the year: for 12 it gives 12 % 12 + 1 = 1,
            // and for 5 it gives 6.
            var other = DateTime.Today.Month % 12 + 1;
            cut.Find("select").Change(other.ToString());
            // Only the selected month may remain in the legend.
            cut.WaitForAssertion(() => Assert.Equal([other + "月"], Legend()));
        }
    }
}

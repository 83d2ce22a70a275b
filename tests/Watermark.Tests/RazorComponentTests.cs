/*
 * Renders single components and pages with bUnit on the real registrations. IClientInstance is
 * built by DispatchProxy, so every device call gets a canned answer. The dialogs are driven both
 * inline, through OnClose, and through MudBlazor's dialog service. The tests check that edits
 * reach the passed model only on OK, that PropertyChanged fires for nodes added later, and that
 * SettingPage follows the static Global.CurrentUser and the update flow.
 */
using System.Reflection;
using Bunit;
using Masa.Blazor;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Watermark.Andorid;
using Watermark.Razor.BlazorPages;
using Watermark.Razor.Components;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Tests
{
    [Collection("Global")]
    public class RazorComponentTests : BunitContext, IAsyncLifetime
    {
        // MudBlazor's services dispose only asynchronously
        Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;
        Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

        // SettingPage's device calls: no update, a fixed version
        class TestClient : DispatchProxy
        {
            /// <summary>
            /// Answers by name and return type: GetVersion gives 1.0.0, Task&lt;bool&gt; methods
            /// give false and Task methods a completed task. Anything else gets null, so void calls
            /// do nothing.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == "GetVersion" ? "1.0.0" : method.ReturnType == typeof(Task<bool>) ? Task.FromResult(false) : method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }

        // an update is found and its download runs until the test ends
        class UpdateClient : TestClient
        {
            public int Downloads;
            /// <summary>
            /// CheckUpdate reports an update. Update counts a download and returns a task that
            /// never completes, so the first download is still running when the button is tapped
            /// again.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == "CheckUpdate" ? Task.FromResult(true) : method.Name == "Update" ? DownloadForever() : base.Invoke(method, args);
            Task DownloadForever()
            {
                Downloads++;
                // The TaskCompletionSource is never set, so its Task never completes.
                return new TaskCompletionSource().Task;
            }
        }

        public RazorComponentTests()
        {
            Services.AddWatermarkServices();
            // Each resolution creates a fresh proxy. The update test adds a later registration,
            // which is the one resolved from then on.
            Services.AddScoped(_ => DispatchProxy.Create<IClientInstance, TestClient>());
            JSInterop.Mode = JSRuntimeMode.Loose;
        }

        static WMText NewText() => new() { Exifs = [new WMExif { Value = "Model" }] };

        /// <summary>
        /// Container IDs mapped to display names, which ExifConfig offers as binding sources.
        /// </summary>
        static readonly Dictionary<string, string> sources = new() { ["canvas"] = "画布", ["c1"] = "容器1" };

        [Fact]
        public void ExifConfig_inline_edits_the_text_in_place()
        {
            var text = NewText();
            WMText closed = null;
            var cut = Render<ExifConfig>(p => p.Add(x => x.mText, text).Add(x => x.ContainerId2Name, sources)
                .Add(x => x.CanvasType, CanvasType.Puzzle).Add(x => x.OnClose, t => closed = t));

            // Changing the first row to FNumber and adding a row, which starts as Make, only
            // change a working copy: text still reads Model until OK.
            cut.Find(".exif-item select").Change("FNumber");
            cut.Find(".exif-add").Click();
            cut.Find(".exif-source").Change("c1");
            Assert.Equal("Model", text.Exifs[0].Value);
            cut.Find(".exif-ok").Click();

            Assert.Same(text, closed);
            // After OK the rows are written into the same WMText instance that was passed in, and
            // OnClose receives that instance.
            Assert.Equal(["FNumber", "Make"], text.Exifs.Select(x => x.Value));
            Assert.Equal("c1", text.BindedContainerId);
        }

        [Fact]
        public async Task ExifConfig_as_dialog_returns_the_text_or_cancels()
        {
            var provider = Render<MudDialogProvider>();
            var dialogs = Services.GetRequiredService<IDialogService>();
            var parameters = new DialogParameters<ExifConfig> { { x => x.mText, NewText() }, { x => x.ContainerId2Name, sources }, { x => x.CanvasType, CanvasType.Puzzle } };

            // The dialog renders inside the MudDialogProvider rendered above, so its elements are
            // found through provider.
            var dialog = await dialogs.ShowAsync<ExifConfig>("", parameters);
            provider.Find(".exif-source").Change("c1");
            provider.Find(".exif-remove").Click();
            provider.Find(".exif-ok").Click();
            // WaitAsync bounds the wait, so a result that never arrives fails after five seconds
            // instead of hanging.
            var result = await dialog.Result.WaitAsync(TimeSpan.FromSeconds(5));
            var text = Assert.IsType<WMText>(result.Data);
            Assert.Empty(text.Exifs);
            Assert.Equal("c1", text.BindedContainerId);

            dialog = await dialogs.ShowAsync<ExifConfig>("", parameters);
            provider.Find(".exif-cancel").Click();
            Assert.True((await dialog.Result.WaitAsync(TimeSpan.FromSeconds(5))).Canceled);
        }

        [Fact]
        public void UploadTemplateDialog_returns_the_form_or_null()
        {
            var results = new List<object>();
            // OnClose gets an object: the filled form on OK and null on cancel, collected here in
            // click order.
            var cut = Render<UploadTemplateDialog>(p => p.Add(x => x.Id, "T1").Add(x => x.Name, "旧名").Add(x => x.OnClose, o => results.Add(o)));

            cut.Find(".upload-coin input").Input("5");
            cut.Find(".upload-desc input").Input("描述");
            cut.Find(".upload-tags input").Input("风景,人像");
            cut.Find(".upload-ok").Click();
            cut.Find(".upload-cancel").Click();

            // MyTemplates reads the result through dynamic
            dynamic data = results[0];
            Assert.Equal("旧名", (string)data.Name);
            Assert.Equal(5, (int)data.Coin);
            Assert.Equal("描述", (string)data.Desc);
            Assert.Equal("风景,人像", (string)data.Tags);
            Assert.Null(results[1]);
        }

        [Fact]
        public void EditComponentDialog_adds_and_removes_containers_and_texts()
        {
            var canvas = new WMCanvas();
            var changes = 0;
            // Counts change events from the canvas tree: one for the added container and one for
            // the added text.
            var cut = Render<EditComponentDialog>(p => p.Add(x => x.mCanvas, canvas).Add(x => x.PropertyChanged, (s, e) => changes++));

            cut.Find(".add-container").Click();
            cut.Find(".add-text").Click();
            var container = Assert.Single(canvas.Children);
            Assert.IsType<WMText>(Assert.Single(container.Controls));
            Assert.Equal(2, changes);

            // a new node is subscribed: editing it reaches the designer
            container.Controls[0].Name = "标题";
            Assert.Equal(3, changes);

            // The second .remove belongs to the text and the first to the container. Once the text
            // is gone, the container's button is the only match.
            cut.FindAll(".remove")[1].Click();
            Assert.Empty(container.Controls);
            cut.Find(".remove").Click();
            Assert.Empty(canvas.Children);
        }

        [Fact]
        public void SettingPage_update_tapped_twice_downloads_once()
        {
            // Registered after the constructor's proxy, so SettingPage resolves this UpdateClient.
            Services.AddScoped(_ => DispatchProxy.Create<IClientInstance, UpdateClient>());
            var cut = Render<SettingPage>();
            cut.FindAll("button").First(b => b.TextContent.Trim() == "更新").Click();
            cut.FindAll("button").First(b => b.TextContent.Trim() == "更新").Click();
            // Two taps while the first download never finishes must start only one download.
            Assert.Equal(1, ((UpdateClient)Services.GetRequiredService<IClientInstance>()).Downloads);
        }

        [Fact]
        public async Task SettingPage_shows_sign_in_or_the_profile_and_switching_forgets_the_account()
        {
            // CurrentUser is static, so it is saved here and put back in finally even when an
            // assert fails.
            var user = Global.CurrentUser;
            try
            {
                Global.CurrentUser = new();
                var cut = Render<SettingPage>();
                Assert.Contains("登录", cut.Markup);
                Assert.Contains("注册", cut.Markup);

                Global.CurrentUser = new WMLoginChildModel { ID = "U1", DISPLAY_NAME = "小王", USER_NAME = "wang@example.com" };
                cut = Render<SettingPage>();
                Assert.Contains("小王", cut.Markup);
                Assert.Contains("wang@example.com", cut.Markup);
                Assert.DoesNotContain("登录", cut.Markup);

                // 切换账号 also forgets the stored account, so ReLogin can't sign it in again
                Global.AppPath.Root = Path.Combine(Path.GetTempPath(), "wm-switch-" + Guid.NewGuid().ToString("N"));
                await Global.WriteAccount2LocalAsync("wang@example.com", "md5");
                cut.FindAll(".setting-row").First(r => r.TextContent.Contains("切换账号")).Click();
                cut.WaitForAssertion(() => Assert.Contains("登录", cut.Markup));
                // After 切换账号, the stored account reads back with a null UserName.
                Assert.Null((await Global.ReadAccountFromLocalAsync()).UserName);
            }
            finally
            {
                Global.CurrentUser = user;
            }
        }
    }
}

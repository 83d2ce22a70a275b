/*
 * Drives whole pages through bUnit the way a user would. The app root is a fresh temp folder, the
 * real registrations are used, and a scripted Device answers the phone calls. Each test writes a
 * one-container template and JPEG photos to disk, then navigates to a route and renders Main or a
 * page stack. Controls are found by their Chinese labels or icon classes, inside WaitForAssertion
 * wherever loading, rendering or saving finishes later. Results are read from Device.Saved and
 * Device.Picks, from files in the template folder, and from snackbar text. Global and GlobalCache
 * are static, and the class sits in the Global collection, whose tests xUnit does not run in
 * parallel.
 */
using Bunit;
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Watermark.Andorid;
using Watermark.Razor.BlazorPages;
using Watermark.Shared.Models;

namespace Watermark.Tests
{
    [Collection("Global")]
    public class PageTests : BunitContext, IAsyncLifetime
    {
        // 手机的替身：记下 Save 收到的图片，选图依次交出 Picks
        class Device(APIHelper api, WMDesignFunc designFunc) : ClientInstance(api, designFunc)
        {
            /// <summary>
            /// Each Save appends its bytes and file name in call order, so tests can check both the
            /// export count and the names.
            /// </summary>
            public List<(byte[] Image, string Name)> Saved { get; } = new();
            /// <summary>
            /// Each PickAsync takes the next queued path and returns null once the queue is empty.
            /// Tests watch the queue drain to know that a pick ran.
            /// </summary>
            public Queue<string> Picks { get; } = new();
            /// <summary>
            /// When this is set, Save throws an IOException whose message the tests later look for
            /// in a snackbar.
            /// </summary>
            public bool StorageFull { get; set; }
            public override void Haptic() { }
            public override void SetColor(string hex) { }
            public override Task<string> PickAsync() => Task.FromResult(Picks.TryDequeue(out var f) ? f : null);
            public override void Save(byte[] image, string fileName)
            {
                if (StorageFull) throw new IOException("存储空间不足");
                Saved.Add((image, fileName));
            }
        }

        Device Phone => (Device)Services.GetRequiredService<IClientInstance>();

        /// <summary>
        /// Writes the same small JPEG under each name in one new temp folder and returns the full
        /// paths in argument order. For example, Photos("a.jpg", "b.jpg") gives two paths in that
        /// folder.
        /// </summary>
        static List<string> Photos(params string[] names)
        {
            var dir = Directory.CreateTempSubdirectory("wm-photos").FullName;
            var paths = names.Select(n => Path.Combine(dir, n)).ToList();
            paths.ForEach(n => File.WriteAllBytes(n, Jpeg()));
            return paths;
        }

        public PageTests()
        {
            // Gives each test instance its own app root, so templates, thumbnails and logos
            // written by other tests are not seen.
            Global.AppPath.Root = Path.Combine(Path.GetTempPath(), "wm-pages-" + Guid.NewGuid().ToString("N"));
            Services.AddWatermarkServices();
            // This is registered after AddWatermarkServices, so as the last IClientInstance
            // registration it is the one resolved.
            Services.AddScoped<IClientInstance, Device>();
            // Loose mode lets JS calls with no setup return defaults. Only byteToUrl is given a
            // result, so preview images get the src blob:preview that the preview test looks for.
            JSInterop.Mode = JSRuntimeMode.Loose;
            JSInterop.Setup<string>("byteToUrl", _ => true).SetResult("blob:preview");
        }

        // MudBlazor 的服务只能异步释放
        Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;
        Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

        /// <summary>
        /// A 120×80 solid-colour JPEG that decodes like a photo but carries no camera data.
        /// </summary>
        static byte[] Jpeg()
        {
            using var bitmap = new SKBitmap(120, 80);
            bitmap.Erase(SKColors.SteelBlue);
            return bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        }

        // 一个带底边和文字的单图模板，写入模板目录
        static string SaveTemplate()
        {
            // A 10 bottom border, plus one bottom container with HeightPercent 10 that holds a
            // text bound to the Model tag.
            var canvas = new WMCanvas { Name = "测试模板", BackgroundColor = "#FFFFFF" };
            canvas.BorderThickness.Bottom = 10;
            var box = new WMContainer { Name = "底部", ContainerAlignment = Shared.Enums.ContainerAlignment.Bottom, HeightPercent = 10 };
            box.Controls.Add(new WMText { Name = "参数", Percent = 100, FontSize = 20, FontColor = "#000000", Exifs = [new WMExif { Value = "Model" }] });
            canvas.Children.Add(box);
            // The template folder is TemplatesFolder concatenated with the canvas ID, and the
            // tests build config.json paths the same way.
            var folder = Global.AppPath.TemplatesFolder + canvas.ID;
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "config.json"), Global.CanvasSerialize(canvas));
            // DownloadedTemplates is replaced with just this template, so the pages find it in
            // memory as well as on disk.
            GlobalCache.DownloadedTemplates = [new WMZipedTemplate { WatermarkId = canvas.ID, Name = canvas.Name, WMCanvas = canvas }];
            return canvas.ID;
        }

        [Fact]
        public void HomeHandsTemplateAndPhotosToPreview()
        {
            var id = SaveTemplate();
            // Home is rendered inside a PPageStack so that the preview opened by 使用 renders in the
            // same tree, where FindComponent can reach it.
            var cut = Render<PPageStack>(p => p.AddChildContent<HomePage>());
            // A .jpg and a .jpeg are uploaded. The assertion below expects both copied into
            // ThumbnailFolder/temp under their own names, in upload order.
            cut.FindComponent<InputFile>().UploadFiles(
                InputFileContent.CreateFromBinary(Jpeg(), "a.jpg"),
                InputFileContent.CreateFromBinary(Jpeg(), "b.jpeg"));
            cut.WaitForAssertion(() => Assert.Contains("已导入 2 张", cut.Markup));

            // There is only one template on home, so the first button whose trimmed text is 使用
            // belongs to it.
            cut.FindAll("button").First(b => b.TextContent.Trim() == "使用").Click();

            cut.WaitForAssertion(() =>
            {
                var page = cut.FindComponent<PreviewPage>().Instance;
                Assert.Equal(id, page.templateId);
                var temp = Path.Combine(Global.AppPath.ThumbnailFolder, "temp");
                Assert.Equal([Path.Combine(temp, "a.jpg"), Path.Combine(temp, "b.jpeg")], page.Images.Select(x => x.Path));
            });
        }

        [Fact]
        public void PreviewShowsPhotoAndExportSavesOneJpegPerPhoto()
        {
            var id = SaveTemplate();
            var names = Photos("a.jpg", "b.jpg");

            // 经路由进入，页面在 MainLayout 里
            Services.GetRequiredService<NavigationManager>().NavigateTo($"/preview/{Uri.EscapeDataString(string.Join(";", names))}/{id}");
            var cut = Render<Watermark.Razor.Main>();
            // 加载完成：预览图和默认选中的容器都已显示
            cut.WaitForAssertion(() =>
            {
                Assert.Contains(cut.FindAll("img"), i => i.GetAttribute("src") == "blob:preview");
                Assert.Contains("底部设置", cut.Markup);
            });

            // 比例 1:1 on a single-photo template: the export is square
            cut.WaitForAssertion(() =>
            {
                cut.FindAll("button").First(b => b.TextContent.Trim() == "比例").Click();
                cut.FindAll("div").Last(d => d.TextContent.Trim() == "1:1").Click();
            });

            cut.Find(".p-page-stack-bar button").Click();
            // 保存 is looked up inside a wait because it shows only after the bar button's click has
            // rendered.
            cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Contains("保存")).Click());

            var device = Phone;
            // One save per photo, in route order, named after the file without its extension:
            // a.jpg and b.jpg give a and b.
            cut.WaitForAssertion(() => Assert.Equal(["a", "b"], device.Saved.Select(s => s.Name)));
            Assert.All(device.Saved, s =>
            {
                // Each export must begin with the JPEG start marker FF D8 and decode to a square
                // image, as the 1:1 ratio asks.
                Assert.Equal([0xFF, 0xD8], s.Image[..2]);
                using var image = SKBitmap.Decode(s.Image);
                Assert.Equal(image.Width, image.Height);
            });

            // a failed save shows its error and takes the loader away
            device.StorageFull = true;
            cut.WaitForAssertion(() => cut.Find(".p-page-stack-bar button").Click());
            cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Contains("保存")).Click());
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".m-snack"), s => s.TextContent.Contains("存储空间不足")));
            // This is checked right after the snackbar appears, so the 导出中 loader must already be
            // gone by then.
            Assert.DoesNotContain("导出中", cut.Markup);
        }

        [Fact]
        public void SplitAddsAPhotoOnceSavesItAndShowsASaveError()
        {
            var names = Photos("a.jpg", "b.jpg");
            Services.GetRequiredService<NavigationManager>().NavigateTo($"/split/{Uri.EscapeDataString(string.Join(";", names))}");
            var cut = Render<Watermark.Razor.Main>();
            // The split route carries only the photo paths; two sortable images show that both
            // loaded before any pick.
            cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".m-sortable__item img").Count));

            // a photo already in the list is not added again
            Phone.Picks.Enqueue(names[0]);
            // The plus icon's parent is the clickable element, and its click awaits PickAsync.
            // That pick returns names[0], a photo already in the list.
            cut.Find(".mdi-plus").ParentElement.Click();
            // An empty queue shows the pick ran; two items afterwards show the duplicate path was
            // dropped.
            cut.WaitForAssertion(() => Assert.Empty(Phone.Picks));
            Assert.Equal(2, cut.FindAll(".m-sortable__item").Count);

            cut.WaitForAssertion(() => cut.Find(".mdi-content-save").ParentElement.Click());
            cut.FindAll("button").First(b => b.TextContent.Contains("保存")).Click();
            // Single checks that the split saved exactly one image, and that its name starts with
            // DFX_.
            cut.WaitForAssertion(() => Assert.StartsWith("DFX_", Assert.Single(Phone.Saved).Name));

            // a failed save shows its error, and the save button comes back
            Phone.StorageFull = true;
            cut.WaitForAssertion(() => cut.Find(".mdi-content-save").ParentElement.Click());
            cut.FindAll("button").First(b => b.TextContent.Contains("保存")).Click();
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".m-snack"), s => s.TextContent.Contains("存储空间不足")));
            cut.WaitForAssertion(() => cut.Find(".mdi-content-save"));
        }

        [Fact]
        public void DesignerSaveShowsTheNewNameOnHomeAndKeepsAStoreLogoInTheTemplate()
        {
            // DeviceType is static and is set before Main renders the designer.
            Global.DeviceType = Shared.Enums.DeviceType.Android;
            var id = SaveTemplate();
            var canvas = GlobalCache.DownloadedTemplates[0].WMCanvas;
            // The canvas from SaveTemplate gets a logo with no Path and is written back to
            // config.json. The designer therefore opens a template whose logo has no picture yet.
            canvas.Children[0].Controls.Add(new WMLogo { Name = "Logo", Percent = 20 });
            File.WriteAllText(Path.Combine(Global.AppPath.TemplatesFolder + id, "config.json"), Global.CanvasSerialize(canvas));
            // store.jpg is placed in LogoesFolder so the logo store has an entry to pick. Picking
            // it must copy the file into the template folder.
            File.WriteAllBytes(Global.AppPath.LogoesFolder + "store.jpg", Jpeg());
            Services.GetRequiredService<NavigationManager>().NavigateTo("/");
            var cut = Render<Watermark.Razor.Main>();
            // 编辑 on home's template card opens the designer. The wait ends once Design has a
            // CurrentCanvas, which shows the template was loaded.
            cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Trim() == "编辑").Click());
            cut.WaitForAssertion(() => Assert.NotNull(cut.FindComponent<Watermark.Razor.Components.Design>().Instance.CurrentCanvas));

            // The cog's parent is the clickable control that opens the settings with the 画布 and 图层
            // tabs.
            cut.Find(".mdi-cog-outline").ParentElement.Click();
            cut.FindAll(".m-tab").First(t => t.TextContent == "画布").Click();
            // a tab shows once the renderer is free (the preview may be rendering)
            cut.WaitForAssertion(() => cut.FindAll("input").First(i => i.GetAttribute("value") == "测试模板").Input("改名模板"));
            cut.FindAll(".m-tab").First(t => t.TextContent == "图层").Click();
            // the logo layer's empty picture (40 px) opens the logo store; picking a logo copies it into the template
            cut.WaitForAssertion(() => cut.FindAll(".image-select").First(d => d.GetAttribute("style").Contains("width:40px")).Click());
            cut.WaitForAssertion(() => cut.Find(".wm-container img").Click());
            cut.WaitForAssertion(() => Assert.True(File.Exists(Path.Combine(Global.AppPath.TemplatesFolder + id, "store.jpg"))));

            // The save icon sits two levels inside its clickable element, which is why
            // ParentElement is taken twice.
            cut.Find(".mdi-content-save-outline").ParentElement.ParentElement.Click();
            cut.Find(".p-page-stack-bar .mdi-arrow-left").Click();
            // Back on home, the card must carry the name typed on the 画布 tab.
            cut.WaitForAssertion(() => Assert.Contains("改名模板", cut.Find(".m-card").TextContent));
            // Reading config.json back shows that the logo Path was saved as the bare file name
            // store.jpg, relative to the template folder.
            Assert.Equal("store.jpg", Global.ReadConfigFromPath(Path.Combine(Global.AppPath.TemplatesFolder + id, "config.json")).Children[0].Controls.OfType<WMLogo>().Single().Path);
        }

        [Fact]
        public void DesignerKeepsTheLastImageAPickGaveAndShowsASaveError()
        {
            Global.DeviceType = Shared.Enums.DeviceType.Android;
            var id = SaveTemplate();
            var canvas = GlobalCache.DownloadedTemplates[0].WMCanvas;
            // Turning on ImageProperties.Show gives the 画布 tab a base-image picker to click.
            canvas.ImageProperties.Show = true;
            var config = Path.Combine(Global.AppPath.TemplatesFolder + id, "config.json");
            File.WriteAllText(config, Global.CanvasSerialize(canvas));
            var photos = Photos("a.jpg", "x.jpg");
            // x.jpg keeps an image name but now holds text.
            File.WriteAllText(photos[1], "不是图片");
            Services.GetRequiredService<NavigationManager>().NavigateTo("/design/" + id);
            var cut = Render<Watermark.Razor.Main>();
            cut.WaitForAssertion(() => Assert.NotNull(cut.FindComponent<Watermark.Razor.Components.Design>().Instance.CurrentCanvas));
            cut.Find(".mdi-cog-outline").ParentElement.Click();

            // 画布: a base image that is no image changes nothing; a photo then shows as the base image
            cut.FindAll(".m-tab").First(t => t.TextContent == "画布").Click();
            // The bad file is queued first: the first click takes x.jpg and must leave one pick.
            // The second click takes a.jpg and must write default.jpg into the template folder.
            Phone.Picks.Enqueue(photos[1]);
            Phone.Picks.Enqueue(photos[0]);
            cut.WaitForAssertion(() => cut.Find(".image-select").Click());
            cut.WaitForAssertion(() => Assert.Single(Phone.Picks));
            cut.Find(".image-select").Click();
            cut.WaitForAssertion(() => Assert.True(File.Exists(Path.Combine(Global.AppPath.TemplatesFolder + id, "default.jpg"))));

            // 图层: the container's picked photo shows at once; a file that is no image keeps it
            cut.FindAll(".m-tab").First(t => t.TextContent == "图层").Click();
            // Holds the live first container, so its Path can be checked after each pick without
            // reading the markup.
            var container = cut.FindComponent<Watermark.Razor.Components.Design>().Instance.CurrentCanvas.Children[0];
            Phone.Picks.Enqueue(photos[0]);
            // The 250 px picker is the container's empty image. Once a.jpg is picked, a 245 px img
            // replaces it, and Path holds the bare name a.jpg.
            cut.WaitForAssertion(() => cut.FindAll(".image-select").First(d => d.GetAttribute("style").Contains("width:250px")).Click());
            cut.WaitForAssertion(() => cut.FindAll("img").First(i => i.GetAttribute("style").Contains("width:245px")));
            Assert.Equal("a.jpg", container.Path);
            Phone.Picks.Enqueue(photos[1]);
            // Clicking the shown image picks again. Waiting for the queue to empty makes sure that
            // pick finished before Path is compared.
            cut.FindAll("img").First(i => i.GetAttribute("style").Contains("width:245px")).Click();
            cut.WaitForAssertion(() => Assert.Empty(Phone.Picks));
            Assert.Equal("a.jpg", container.Path);

            // a save that can't write config.json shows the error, not success
            File.Delete(config);
            // A directory named config.json makes the file write fail, and the error text is
            // expected to mention config.json.
            Directory.CreateDirectory(config);
            cut.Find(".mdi-content-save-outline").ParentElement.ParentElement.Click();
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".m-snack"), s => s.TextContent.Contains("config.json")));
            // This is checked after the error snackbar has appeared, so no success message was
            // shown beside it.
            Assert.DoesNotContain(cut.FindAll(".m-snack"), s => s.TextContent.Contains("保存成功"));
        }

        [Fact]
        public async Task AppSettingSwitchTurnsThemeDarkAndKeepsItAndAccountEntriesNeedSignIn()
        {
            SaveTemplate(); // a local template: the layout's start asks no server
            // A user with no ID counts as signed out, so the account entries stay hidden.
            Global.CurrentUser = new WMLoginChildModel();
            Services.GetRequiredService<NavigationManager>().NavigateTo("/appsetting");
            var cut = Render<Watermark.Razor.Main>();
            cut.WaitForAssertion(() => Assert.Contains("深色模式", cut.Markup));
            Assert.DoesNotContain("注销账号", cut.Markup);

            // The switch must turn MudThemeProvider dark at once and also store the choice. After
            // InitConfig reloads the settings, DARK_MODE is still true.
            cut.Find("input[role=switch]").Change(true);
            Assert.True(cut.FindComponent<MudBlazor.MudThemeProvider>().Instance.IsDarkMode);
            await GlobalConfig.InitConfig();
            Assert.True(GlobalConfig.DARK_MODE);

            // Giving the user an ID and re-rendering only AppSettingPage makes the signed-in
            // entries 修改密码 and 注销账号 appear.
            Global.CurrentUser = new WMLoginChildModel { ID = "u1" };
            cut.FindComponent<AppSettingPage>().Render();
            Assert.Contains("修改密码", cut.Markup);
            Assert.Contains("注销账号", cut.Markup);
            // Puts back a signed-out user for later tests in the collection.
            Global.CurrentUser = new WMLoginChildModel();
        }
    }
}

/*
 * Runs a Blazor page for editing one watermark canvas, with a delayed preview, saving and saving
 * as a new template. On start it loads the canvas and its callbacks for the route's cid and
 * subscribes to the canvas's property changes. Each change, and each hotkey call, goes through one
 * shared debouncer to RenderPreview, which fills url and SrcLoading for the markup. Saving writes
 * config.json under the templates folder and adds or refreshes entries in
 * GlobalCache.DownloadedTemplates. The StackPop handler refreshes the cached thumbnail when the
 * page is popped, then detaches itself.
 */
using Masa.Blazor.Presets;
using Masa.Blazor;
using Masa.Blazor.Presets.PageStack.NavController;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using System.ComponentModel;

using SkiaSharp;
using Watermark.Shared.Models;
using Watermark.Shared.Enums;
using Watermark.Shared;
using Watermark.Razor.Components.Layout;
using Watermark.Razor.Parts;
using System.Linq.Expressions;

namespace Watermark.Razor.Components
{
    [Layout(typeof(MainLayout))]
    [Route("/design/{cid}")]
    public partial class Design : PStackPageBase
    {
        /// <summary>
        /// Route segment for the template; when it is empty, the injected designFunc is used as it
        /// is.
        /// </summary>
        [Parameter] public string cid { get; set; } = null!;
        /// <summary>
        /// These parameters are replaced at start-up whenever designFunc yields a non-null canvas;
        /// otherwise the values passed in stay.
        /// </summary>
        [Parameter] public WMCanvas CurrentCanvas { get; set; } = null!;
        [Parameter] public Func<WMLogo, Task> SelectLogo { get; set; } =null!;
        [Parameter] public Func<WMContainer, Task> SelectContainer { get; set; } = null!;
        [Parameter] public Func<Task<string>> SelectDefaultImageEvt { get; set; } = null!;
        [Parameter] public Action<Action> HotKeyEvt { get; set; } = null!;

        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// Nothing happens when no OnClose handler is bound.
        /// </summary>
        void Exit()
        {
            if (OnClose.HasDelegate)
            {
                OnClose.InvokeAsync();
            }
        }
        [Inject] PageStackNavController NavController { get; set; } = null!;
        [Inject] APIHelper api { get; set; } = null!;
        [Inject] IWMWatermarkHelper helper { get; set; } = null!;
        [Inject] IClientInstance ClientInstance { get; set; } = null!;
        [Inject] WMDesignFunc designFunc { get; set; } = null!;
        [Inject] IPopupService PopupService { get; set; } = null!;
        [Inject] IJSRuntime JSRuntime { get; set; } = null!;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                ClientInstance.SetColor("#F5F5F5");
                //多种方式加载模板
                if (!string.IsNullOrEmpty(cid))
                    designFunc = await ClientInstance.GetWMDesignFunc(cid);

                // designFunc is either the instance fetched for cid or the injected one, and
                // either may have no canvas.
                var canvas = designFunc?.CurrentCanvas;
                if (canvas != null)
                {
                    CurrentCanvas = canvas;
                    SelectLogo = designFunc!.SelectLogo;
                    SelectContainer = designFunc!.SelectContainer;
                    SelectDefaultImageEvt = designFunc!.SelectDefaultImageEvt;
                    HotKeyEvt = designFunc!.HotKeyEvt;
                }
                // Without a canvas the method stops here, so no change subscription, preview,
                // visit record or pop handler is set up.
                if (CurrentCanvas == null)
                {
                    Common.ShowMsg(PopupService, "模板加载失败，请重试", AlertTypes.Error);
                    return;
                }
                // Every property change on the canvas now leads to PreviewImageRefresh.
                Global.Subscribe(CurrentCanvas, PropertyChanged);
                this.PreviewImageRefresh();

                try
                {
                    // The hotkey source gets the refresh method itself. Its errors are shown here
                    // so that the visit record and pop handler below are still set up.
                    this.HotKeyEvt?.Invoke(this.PreviewImageRefresh);
                }
                catch (Exception ex)
                {
                    Common.ShowMsg(PopupService, ex.Message, AlertTypes.Error);
                }


                api.PageVisitRecord(ProgramPage.DesignPage, Global.DeviceType);

                // 监听退出事件
                NavController.StackPop += Popped;
            }
            catch (Exception ex)
            {
                Common.ShowMsg(PopupService, ex.Message, AlertTypes.Error);
            }
        }
        /// <summary>
        /// Created on first use and reused, so every refresh request goes through the same
        /// instance.
        /// </summary>
        Debouncer? debouncedAction;
        /// <summary>
        /// Being async void, this returns to the property-change and hotkey callers without waiting
        /// for the render.
        /// </summary>
        private async void PreviewImageRefresh()
        {
            if (CurrentCanvas == null)
                return;

            if (debouncedAction == null)
            {
                // Built once with RenderPreview and 1000, and kept for the page's lifetime.
                debouncedAction = new Debouncer(RenderPreview, 1000);
            }
            await debouncedAction.InvokeAsync();
        }
        async Task RenderPreview()
        {
            // The loading flag is shown before the slow generation starts and is cleared only
            // after url holds the new image.
            SrcLoading = true;
            // InvokeAsync marshals the re-render onto the renderer's context, since RenderPreview
            // may resume from the debouncer's timer.
            await InvokeAsync(StateHasChanged);
            var data = await helper.GenerationAsync(CurrentCanvas, null, true, true);
            // The JS function byteToUrl turns the generated bytes into the string the preview
            // binds to.
            url= await JSRuntime.InvokeAsync<string>("byteToUrl", data);
            SrcLoading = false;
            await InvokeAsync(StateHasChanged);
        }
        private  void SaveTemplate()
        {
            string msg = "保存成功！";
            var type = AlertTypes.Success;
            try
            {
                var templates = Global.AppPath.TemplatesFolder;
                // The path is joined by plain concatenation, so TemplatesFolder must end with a
                // separator for the folder to sit inside it.
                var directoryPath = templates + CurrentCanvas.ID;
                if (!Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);
                var json =Global.CanvasSerialize(CurrentCanvas);
                // Overwrites any config.json already stored for this canvas ID.
                File.WriteAllText(directoryPath + Path.DirectorySeparatorChar + "config.json", json);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                type = AlertTypes.Error;
            }
            finally
            {
                // A failed folder or file write shows its error instead of the success message.
                Common.ShowMsg(PopupService, msg, type);
            }
        }
        string newTemplateName ="";
        bool showDialog = false;
        private async void SaveAs()
        {
            string msg = "保存成功！";
            var type = AlertTypes.Success;
            try
            {

                // An empty name returns inside try, so no message is shown and the dialog stays
                // open.
                if (string.IsNullOrEmpty(newTemplateName))
                    return;
                // Format "N" gives 32 hex digits with no hyphens, which are then upper-cased to
                // form the new folder name.
                var templateId = Guid.NewGuid().ToString("N").ToUpper();
                var templates = Global.AppPath.TemplatesFolder;
                var directoryPath = templates + templateId;
                if (!Directory.Exists(directoryPath))
                    Directory.CreateDirectory(directoryPath);

                DirectoryInfo folder = new DirectoryInfo(templates + CurrentCanvas.ID);
                // Only top-level files of the current template's folder are copied; config.json
                // among them is overwritten below.
                foreach (FileInfo file in folder.GetFiles())
                {
                    if (file.Exists)
                    {
                        string destFilePath = directoryPath + Path.DirectorySeparatorChar + file.Name;
                        file.CopyTo(destFilePath, true);
                    }
                }

                // A serialize-then-read round trip yields cfg, so the new ID and name are set on
                // the result rather than directly on CurrentCanvas.
                var cfg = Global.ReadConfig(Global.CanvasSerialize(CurrentCanvas));
                cfg.ID = templateId;
                cfg.Name = newTemplateName;
                var json =Global.CanvasSerialize(cfg);
                File.WriteAllText(directoryPath + Path.DirectorySeparatorChar + "config.json", json);


                var savedTemplate = new WMZipedTemplate()
                {
                    WatermarkId = templateId,
                    WMCanvas = cfg
                };
                // The new template's Exif map gets default metadata under its own new ID.
                savedTemplate.WMCanvas.Exif[savedTemplate.WMCanvas.ID] = ExifHelper.DefaultMeta;
                savedTemplate.CanvasType = savedTemplate.WMCanvas.CanvasType;
                var thumb = await helper.GenerationAsync(savedTemplate.WMCanvas, null, true, false);
                savedTemplate.Src = await JSRuntime.InvokeAsync<string>("byteToUrl", thumb);
                // The new template goes into the cache that Popped searches by WatermarkId.
                GlobalCache.DownloadedTemplates.Add(savedTemplate);
                // The dialog closes only on success; on an exception it stays open with the error
                // shown.
                this.showDialog = false;
                this.StateHasChanged();
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                type = AlertTypes.Error;
            }
            // The exception text is shown with the error alert style.
            Common.ShowMsg(PopupService, msg, type);
        }


        /// <summary>
        /// Sender and arguments are ignored; any change just requests a debounced refresh.
        /// </summary>
        void PropertyChanged(object sender,
                                               PropertyChangedEventArgs args)
        {
            this.PreviewImageRefresh();
        }
        /// <summary>
        /// 页面被弹出时，自动缓存水印模板，提供快速查询
        /// </summary>
        private async void Popped(object obj, PageStackPopEventArgs args)
        {
            try
            {
                // The cache entry is found by the route's cid, but its thumbnail and name are
                // taken from CurrentCanvas.
                var idx = GlobalCache.DownloadedTemplates.FindIndex(x => x.WatermarkId == cid);
                if (idx >= 0)
                {
                    var model = GlobalCache.DownloadedTemplates[idx];
                    // The entry is removed and reinserted at the same index once its thumbnail is
                    // regenerated, so the cached list keeps its order and a failed render keeps it.
                    var thumb = await helper.GenerationAsync(CurrentCanvas, null, true, false);
                    model.Src = await JSRuntime.InvokeAsync<string>("byteToUrl", thumb);
                    model.Name = CurrentCanvas.Name;
                    GlobalCache.DownloadedTemplates.Remove(model);
                    GlobalCache.DownloadedTemplates.Insert(idx, model);
                    await InvokeAsync(StateHasChanged);
                }
                // Runs whether or not an entry was found, but is skipped when anything above
                // throws.
                Global.Callback?.Invoke();
            }
            catch (Exception ex)
            {
                Common.ShowMsg(PopupService, ex.Message, AlertTypes.Error);
            }
            finally
            {
                // The handler unsubscribes itself after the first pop so a closed page does not
                // react to later pops, also when anything above throws.
                NavController.StackPop -= Popped;
            }
        }
        /// <summary>
        /// Nullable flag, set to false at start.
        /// </summary>
        bool? openSetting = false;
        WMThickness BorderThickness = new WMThickness();
        /// <summary>
        /// Holds the string from byteToUrl; it stays empty until the first render finishes.
        /// </summary>
        string url = "";
        bool SrcLoading = false;
        /// <summary>
        /// Starts empty; nothing in this file fills it.
        /// </summary>
        List<string> Fonts
            = new List<string>();
        /// <summary>
        /// Ratios are width:height strings; "2.39:1" shows that a side may be a decimal.
        /// </summary>
        List<string> Ratios
           = new List<string>() {
               "1:1",
            "16:9",
            "9:16",
            "3:2",
            "2:3",
            "4:3",
            "3:4",
            "21:9",
            "18:9",
            "2.39:1"
                };
    }
}

/*
 * Shows a dialog of watermark templates in three groups: canvases read from local folders,
 * templates the signed-in user has liked, and templates the user has uploaded. Each template is
 * shown as a card with action buttons. On start it loads the local folders, then the liked list,
 * then the uploaded list, then records a page visit, each awaited in turn. A local card's preview
 * is rendered from the canvas config, turned into a browser URL through JS interop, and stored in
 * previewUrls under the canvas ID. Download and delete rerun InitTemplates so the local cards
 * follow the folder contents. The loading flag and loadingMessage drive the overlay, and showLogin
 * and showUpload open the nested dialogs.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.IO;
using Watermark.Razor.Parts;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components;

/// <summary>
/// IDisposable is implemented only to raise OnCloseEvt when the component is removed.
/// </summary>
public class MyTemplates : ComponentBase, IDisposable
{
    [Inject] private APIHelper api { get; set; }
    /// <summary>
    /// Renders a canvas into the image bytes that become each local card's preview.
    /// </summary>
    [Inject] private IWMWatermarkHelper helper { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private IPopupService PopupService { get; set; }
    /// <summary>
    /// Holds the upload dialog state. Upload sets Show, Id and Name; UploadClosed reads Id for the
    /// request and clears Show.
    /// </summary>
    UploadTemplateDialog.UploadParameter showUpload = new();
    bool showLogin = false;
    /// <summary>
    /// Starts true, so the overlay covers the first render until InitTemplates clears it.
    /// </summary>
    bool loading = true;
    string loadingMessage = "正在加载模板...";
    /// <summary>
    /// The local canvases. InitTemplates replaces the whole list, and Upload and DownloadEdit look
    /// canvases up in it by ID.
    /// </summary>
    List<WMCanvas> wMTemplates = new();
    /// <summary>
    /// The current user's uploads as returned by api.GetWatermarks, with Src filled in locally.
    /// </summary>
    List<WMZipedTemplate> ZipedTemplates { get; set; } = new();
    /// <summary>
    /// Reset to an empty list before each fetch in LoadILikeTemplate, so a failed fetch shows no
    /// liked cards.
    /// </summary>
    List<WMZipedTemplate> ILikeTemplates { get; set; } = new();
    /// <summary>
    /// Bound two-way to the outer MDialog's Value, so the parent decides when the dialog is open.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; }
    [Parameter]
    public EventCallback<bool> VisibleChanged { get; set; }

    /// <summary>
    /// A plain delegate that EditTemplate calls synchronously, not an EventCallback.
    /// </summary>
    [Parameter]
    public Action<WMCanvas> EditTemplateEvt { get; set; }

    [Parameter]
    public EventCallback OnCloseEvt { get; set; }
    /// <summary>
    /// Maps template IDs to values from api.GetVersions and is passed to every local card. It is
    /// replaced only on a successful reply with data, so a failed request keeps the previous map.
    /// </summary>
    Dictionary<string, int> Versions = new();

    /// <summary>
    /// Sequence numbers are fixed literals for each call site; the renderer matches frames by them
    /// when diffing, so each source position needs its own number and must keep it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // These rules style the dialog content class and the row class set below; the row's height
        // is the dialog height minus 64px and it scrolls on its own.
        builder.AddMarkupContent(0, "<style>\n    .mud-card-actions {\n        position: relative;\n    }\n\n    .m-dialog-custom {\n        height: 90%;\n    }\n\n        .m-dialog-custom .content {\n            overflow-y: auto;\n            padding: 5px;\n            height: calc(100% - 64px);\n            scrollbar-width: none;\n            margin: 0px;\n            border: 10px solid #fff;\n        }\n</style>\n");
        builder.OpenComponent<MDialog>(1);
        builder.AddComponentParameter(2, "Style", "min-width:50%;min-height:50%;width:90%; overflow-y:hidden;");
        builder.AddComponentParameter(3, "Value", Visible);
        // Closing the dialog from inside forwards the new value to VisibleChanged, so the parent's
        // bound flag stays in step.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, VisibleChanged));
        builder.AddComponentParameter(5, "ContentClass", "m-dialog-custom");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<MToolbar>(7);
            dialog.AddComponentParameter(8, "Flat", true);
            dialog.AddComponentParameter(9, "Color", "primary");
            dialog.AddComponentParameter(10, "Dark", true);
            dialog.AddAttribute(11, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MToolbarTitle>(12);
                toolbar.AddComponentParameter(13, "Style", "position:absolute");
                toolbar.AddAttribute(14, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(15, "我的模板")));
                toolbar.CloseComponent();
            }));
            dialog.CloseComponent();
            dialog.OpenComponent<MRow>(17);
            dialog.AddComponentParameter(18, "Dense", true);
            dialog.AddComponentParameter(19, "Class", "content");
            // Passed as a method group, so BuildContent rebuilds the whole grid on every render
            // from the current lists.
            dialog.AddAttribute(20, "ChildContent", (RenderFragment)BuildContent);
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes, in order: a header with a refresh button, the local cards, the liked header and
    /// cards, the uploaded header and cards, then the loading overlay and the login and upload
    /// dialogs, all inside one MRow.
    /// </summary>
    private void BuildContent(RenderTreeBuilder row)
    {
        row.OpenComponent<MCol>(21);
        // Twelve columns span the full grid width; the cards use three each, so four cards fit on
        // a row.
        row.AddComponentParameter(22, "Cols", (StringNumber)12);
        row.AddAttribute(23, "ChildContent", (RenderFragment)(col =>
        {
            col.OpenElement(24, "div");
            col.AddAttribute(25, "style", "font-size:1.5rem;");
            col.AddMarkupContent(26, "<b>我本地的</b>");
            col.OpenComponent<IconButton>(27);
            col.AddComponentParameter(28, "Icon", ICONS.Refresh);
            // Refresh reruns InitTemplates, which rereads every template folder and rebuilds the
            // previews.
            col.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, InitTemplates));
            col.CloseComponent();
            col.CloseElement();
        }));
        row.CloseComponent();

        // Each iteration reuses the same sequence numbers and sets no key, so cards are matched by
        // position when the list changes.
        foreach (var template in wMTemplates)
        {
            row.OpenComponent<MCol>(30);
            row.AddComponentParameter(31, "Cols", (StringNumber)3);
            row.AddAttribute(32, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<MarketCard>(33);
                col.AddComponentParameter(34, "canvas", template);
                // The card hands a template ID back to Download, which asks before overwriting and
                // then reloads the local list.
                col.AddComponentParameter(35, "DownloadEvt", EventCallback.Factory.Create<string>(this, Download));
                col.AddComponentParameter(36, "Versions", Versions);
                col.AddComponentParameter(37, "Name", template.Name);
                // The indexer throws if the ID is missing, so every canvas in wMTemplates must
                // already have a preview URL in previewUrls; InitTemplates fills previewUrls before
                // it adds the canvas.
                col.AddComponentParameter(38, "Src", previewUrls[template.ID]);
                col.AddAttribute(39, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<IconButton>(40);
                    card.AddComponentParameter(41, "Icon", ICONS.CloudUpload);
                    // Each lambda captures its own foreach variable, so every button acts on the
                    // template of its own card.
                    card.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Upload(template.ID)));
                    card.AddComponentParameter(43, "Class", "mx-1");
                    card.AddComponentParameter(44, "Elevation", (StringNumber)1);
                    card.CloseComponent();
                    card.OpenComponent<IconButton>(46);
                    card.AddComponentParameter(47, "Icon", ICONS.Edit);
                    card.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditTemplate(template)));
                    card.AddComponentParameter(49, "Class", "mx-1");
                    card.AddComponentParameter(50, "Elevation", (StringNumber)1);
                    card.CloseComponent();
                    card.OpenComponent<MSpacer>(52);
                    card.CloseComponent();
                    card.OpenComponent<IconButton>(54);
                    card.AddComponentParameter(55, "Icon", ICONS.DeleteOutline);
                    // DeleteTemplate removes the folder whose path is TemplatesFolder with this ID
                    // appended, then reloads the list.
                    card.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTemplate(template.ID)));
                    card.AddComponentParameter(57, "Class", "mx-1");
                    card.AddComponentParameter(58, "Color", "error");
                    card.AddComponentParameter(59, "Elevation", (StringNumber)1);
                    card.CloseComponent();
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();
        }

        row.OpenComponent<MCol>(60);
        row.AddComponentParameter(61, "Cols", (StringNumber)12);
        row.AddAttribute(62, "ChildContent", (RenderFragment)(col =>
            col.AddMarkupContent(63, "<div style=\"font-size:1.5rem;\"><b>我收藏的</b></div>")));
        row.CloseComponent();

        // Liked cards get no DownloadEvt or Versions. Their buttons remove the like or download
        // the template and open it for editing.
        foreach (var t in ILikeTemplates)
        {
            row.OpenComponent<MCol>(64);
            row.AddComponentParameter(65, "Cols", (StringNumber)3);
            row.AddAttribute(66, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<MarketCard>(67);
                col.AddComponentParameter(68, "canvas", t.WMCanvas);
                // A null Name falls back to Desc, so a card from the server without a name still
                // shows a label.
                col.AddComponentParameter(69, "Name", t.Name ?? t.Desc);
                col.AddComponentParameter(70, "Src", t.Src);
                col.AddAttribute(71, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<IconButton>(72);
                    card.AddComponentParameter(73, "Icon", ICONS.DeleteOutline);
                    card.AddComponentParameter(74, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteILike(t.WatermarkId)));
                    card.AddComponentParameter(75, "Elevation", (StringNumber)1);
                    card.AddComponentParameter(76, "Color", "error");
                    card.CloseComponent();
                    card.OpenComponent<MSpacer>(78);
                    card.CloseComponent();
                    card.OpenComponent<IconButton>(80);
                    card.AddComponentParameter(81, "Icon", ICONS.Edit);
                    card.AddComponentParameter(82, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadEdit(t.WatermarkId)));
                    card.AddComponentParameter(83, "Elevation", (StringNumber)1);
                    card.CloseComponent();
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();
        }

        row.OpenComponent<MCol>(84);
        row.AddComponentParameter(85, "Cols", (StringNumber)12);
        row.AddAttribute(86, "ChildContent", (RenderFragment)(col =>
            col.AddMarkupContent(87, "<div style=\"font-size:1.5rem;\"><b>我上传的</b></div>")));
        row.CloseComponent();

        // Uploaded cards add a shop visibility toggle next to the download and edit buttons.
        foreach (var t in ZipedTemplates)
        {
            row.OpenComponent<MCol>(88);
            row.AddComponentParameter(89, "Cols", (StringNumber)3);
            row.AddAttribute(90, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<MarketCard>(91);
                col.AddComponentParameter(92, "canvas", t.WMCanvas);
                col.AddComponentParameter(93, "Name", t.Name ?? t.Desc);
                col.AddComponentParameter(94, "Src", t.Src);
                col.AddAttribute(95, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MButton>(96);
                    // A template with Visible false gets the warning color, and the label below
                    // switches between two texts on the same flag.
                    card.AddComponentParameter(97, "Color", t.Visible ? "" : "warning");
                    card.AddComponentParameter(98, "Style", "cursor:pointer;");
                    // TakeOffOnShop flips t.Visible only after the server confirms, and this
                    // button's color and label follow that change.
                    card.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeOffOnShop(t)));
                    card.AddAttribute(100, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MIcon>(101);
                        button.AddComponentParameter(102, "Left", true);
                        button.AddAttribute(103, "ChildContent", (RenderFragment)(icon => icon.AddContent(104, "mdi-store-off")));
                        button.CloseComponent();
                        button.AddContent(105, t.Visible ? "下架" : "上架");
                    }));
                    card.CloseComponent();
                    card.OpenComponent<MSpacer>(107);
                    card.CloseComponent();
                    card.OpenComponent<IconButton>(109);
                    card.AddComponentParameter(110, "Icon", ICONS.Download);
                    card.AddComponentParameter(111, "Color", "Color.Default");
                    card.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Download(t.WatermarkId)));
                    card.AddComponentParameter(113, "Class", "mx-1");
                    card.AddComponentParameter(114, "Elevation", (StringNumber)1);
                    card.CloseComponent();
                    card.OpenComponent<IconButton>(116);
                    card.AddComponentParameter(117, "Icon", ICONS.Edit);
                    card.AddComponentParameter(118, "Color", "Color.Default");
                    card.AddComponentParameter(119, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadEdit(t.WatermarkId)));
                    card.AddComponentParameter(120, "Class", "mx-1");
                    card.AddComponentParameter(121, "Elevation", (StringNumber)1);
                    card.CloseComponent();
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();
        }

        // The overlay sits inside the row with ZIndex 9999 so it covers the cards; its
        // ValueChanged writes back into loading.
        row.OpenComponent<MOverlay>(122);
        row.AddComponentParameter(123, "Dark", false);
        row.AddComponentParameter(124, "Absolute", false);
        row.AddComponentParameter(125, "ZIndex", 9999);
        row.AddComponentParameter(126, "Value", loading);
        row.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => loading = value));
        row.AddAttribute(128, "ChildContent", (RenderFragment)(overlay =>
        {
            overlay.OpenComponent<MCard>(129);
            overlay.AddComponentParameter(130, "Style", "display:flex;flex-direction:column;height:160px;width:160px;align-items:center;justify-content:center");
            overlay.AddAttribute(131, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MProgressCircular>(132);
                card.AddComponentParameter(133, "Indeterminate", true);
                card.AddComponentParameter(134, "Color", "primary");
                card.AddComponentParameter(135, "Class", "my-1");
                card.CloseComponent();
                card.OpenComponent<Label>(137);
                // Shows loadingMessage, which the delete and upload paths change before their work
                // starts.
                card.AddComponentParameter(138, "Name", loadingMessage);
                card.CloseComponent();
            }));
            overlay.CloseComponent();
        }));
        row.CloseComponent();

        // The login dialog is opened by Upload when there is no user ID and closed by loginClosed.
        row.OpenComponent<MDialog>(140);
        row.AddComponentParameter(141, "ContentStyle", "width:350px;padding:10px;");
        row.AddComponentParameter(142, "Value", showLogin);
        row.AddComponentParameter(143, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => showLogin = value));
        row.AddAttribute(144, "ChildContent", (RenderFragment)(login =>
        {
            login.OpenComponent<LoginContent>(145);
            login.AddComponentParameter(146, "CloseEvent", EventCallback.Factory.Create<bool>(this, loginClosed));
            login.CloseComponent();
        }));
        row.CloseComponent();

        // OnClose passes the dialog's result as an object; UploadClosed takes it as dynamic and
        // treats null as a cancel.
        row.OpenComponent<MDialog>(148);
        row.AddComponentParameter(149, "ContentStyle", "width:400px;padding:10px;");
        row.AddComponentParameter(150, "Value", showUpload.Show);
        row.AddComponentParameter(151, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => showUpload.Show = value));
        row.AddAttribute(152, "ChildContent", (RenderFragment)(upload =>
        {
            upload.OpenComponent<UploadTemplateDialog>(153);
            upload.AddComponentParameter(154, "OnClose", EventCallback.Factory.Create<object>(this, UploadClosed));
            upload.AddComponentParameter(155, "Id", showUpload.Id);
            upload.AddComponentParameter(156, "Name", showUpload.Name);
            upload.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// The steps run one after another. InitTemplates and LoadCloudTemplate catch their own errors,
    /// but an exception from LoadILikeTemplate or the page visit call ends the sequence and is
    /// shown here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            await InitTemplates();
            await LoadILikeTemplate();
            await LoadCloudTemplate();
            // The visit is recorded only after all three loads return without an exception
            // escaping to this catch.
            await api.PageVisitRecord(ProgramPage.Templates, DeviceType.PC);
        }
        catch (Exception e)
        {
            Common.ShowMsg(PopupService, e.Message, Masa.Blazor.AlertTypes.Error);
        }
    }
    /// <summary>
    /// Stays null until the first InitTemplates. That is safe because BuildContent reads it only
    /// inside the loop over wMTemplates, which starts empty.
    /// </summary>
    Dictionary<string, string> previewUrls;
    private async Task InitTemplates()
    {
        try
        {
            loading = true;
            // previewUrls and wMTemplates are both rebuilt from scratch on every call, so a deleted
            // or replaced folder leaves no stale preview or card.
            previewUrls = new();
            // Creating the folder first lets GetDirectories run on a fresh install instead of
            // throwing.
            if (!Directory.Exists(Global.AppPath.TemplatesFolder))
            {
                Directory.CreateDirectory(Global.AppPath.TemplatesFolder);
            }
            DirectoryInfo dirInfo = new DirectoryInfo(Global.AppPath.TemplatesFolder);
            wMTemplates = new List<WMCanvas>();
            // Subfolders without a config.json are skipped and produce no card.
            foreach (var dir in dirInfo.GetDirectories())
            {
                var configPath = dir.FullName + Path.DirectorySeparatorChar + "config.json";
                if (File.Exists(configPath))
                {
                    // Task.Run reads and parses the config off the calling thread.
                    var canvas = await Task.Run(() => Global.ReadConfigFromPath(configPath));
                    // Before generating the preview, the Exif entry for the canvas ID is set to
                    // the default metadata, replacing any entry already there.
                    canvas.Exif[canvas.ID] = ExifHelper.DefaultMeta;
                    // Fonts are initialized for this canvas before generation, because rendering
                    // the preview draws its text.
                    await Global.InitFonts([canvas]);
                    var bytes = await helper.GenerationAsync(canvas, null, async: true);
                    // previewUrls must be filled before the canvas is added on the next line,
                    // because the StateHasChanged that follows may render the card, and the card
                    // reads previewUrls[template.ID].
                    previewUrls[canvas.ID] = await JSRuntime.InvokeAsync<string>("byteToUrl", bytes);
                    wMTemplates.Add(canvas);
                    // Rendering after each canvas makes the cards appear one by one while the rest
                    // are still loading.
                    StateHasChanged();
                }
            }
            // All IDs are sent in one request after the loop; with no template folders the list is
            // empty.
            var res = await api.GetVersions(wMTemplates.Select(x => x.ID).ToList());
            if (res.success && res.data != null)
            {
                Versions = res.data;
            }
            // Cleared here for the success path and again in finally, so an exception also leaves
            // the flag false.
            loading = false;
            StateHasChanged();
        }
        catch (Exception ex)
        {

            Common.ShowMsg(PopupService, ex.Message, Masa.Blazor.AlertTypes.Error);
        }
        finally
        {
            loading = false;
            // Forces a full garbage collection after every load, whether it succeeded or failed,
            // to release the preview byte arrays.
            GC.Collect();
        }
    }
    /// <summary>
    /// Returns with no request when no user is signed in, leaving ZipedTemplates as it was.
    /// </summary>
    private async Task LoadCloudTemplate()
    {
        try
        {
            if (string.IsNullOrEmpty(Global.CurrentUser.ID))
            {
                return;
            }
            // Requests page 1 with a page size of 100, using the countDesc sort key.
            ZipedTemplates =  await api.GetWatermarks(Global.CurrentUser.ID, 1, 100, "countDesc");
            // Src is built locally from each WatermarkId rather than taken from the response.
            ZipedTemplates.ForEach(x => x.Src = Global.GetSrc(x.WatermarkId));
        }
        catch (Exception ex)
        {
            Common.ShowMsg(PopupService, ex.Message, Masa.Blazor.AlertTypes.Error);
        }
        finally
        {
            GC.Collect();
        }
    }
    /// <summary>
    /// Has no catch of its own, so an exception from the disk or the API reaches
    /// OnInitializedAsync.
    /// </summary>
    private async Task LoadILikeTemplate()
    {
        if (string.IsNullOrEmpty(Global.CurrentUser.ID))
        {
            return;
        }
        // Ensures the market folder exists before its subfolders are listed.
        if (!Directory.Exists(Global.AppPath.MarketFolder))
        {
            Directory.CreateDirectory(Global.AppPath.MarketFolder);
        }
        DirectoryInfo dirInfo = new DirectoryInfo(Global.AppPath.MarketFolder);
        var localWatermarks = dirInfo.GetDirectories().Select(x => x.Name).ToList();
        var res = await api.GetILike(Global.CurrentUser.ID);
        ILikeTemplates = new List<WMZipedTemplate>();
        if (res!=null && res.success)
        {
            ILikeTemplates = res.data;
        }else
        {
            // A null response shows a message with null content; a failed one shows the server's
            // message text.
            Common.ShowMsg(PopupService, res?.message?.content, Masa.Blazor.AlertTypes.Error);
        }
        // Src is built from each WatermarkId, the same way LoadCloudTemplate builds it.
        ILikeTemplates.ForEach(x => x.Src = Global.GetSrc(x.WatermarkId));
    }



    private void EditTemplate(WMCanvas canvas)
    {
        EditTemplateEvt(canvas);
    }
    /// <summary>
    /// Runs as async void from a click. After the user confirms, the template's folder and
    /// everything in it are deleted recursively.
    /// </summary>
    private async void DeleteTemplate(string id)
    {
        var isConfirmed = await PopupService.ConfirmAsync("删除", "确定删除模板？", Masa.Blazor.AlertTypes.Info);
        if (isConfirmed == true)
        {
            try
            {
                loadingMessage = "正在删除...";
                Directory.Delete(Global.AppPath.TemplatesFolder + id, true);
                // Renders once with the new loading message before the reload in finally starts.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Common.ShowMsg(PopupService, ex.Message, Masa.Blazor.AlertTypes.Error);
            }finally
            {
                // The list is reloaded in finally, so the cards reflect the disk even when the
                // delete throws and the catch shows the error.
                loadingMessage = "正在加载...";
                await InitTemplates();
            }
        }
    }
    /// <summary>
    /// Without a signed-in user the login dialog opens instead. Otherwise the server check in
    /// ConfirmCover must pass before the upload dialog opens.
    /// </summary>
    private async void Upload(string watermarkId)
    {
        if(string.IsNullOrEmpty(Global.CurrentUser.ID))
        {
            showLogin = true;
            return;
        }
        if (!await ConfirmCover(watermarkId))
        {
            return;
        }
        // If no local canvas has this ID, the dialog opens with empty Id and Name.
        var template = wMTemplates.FirstOrDefault(c => c.ID == watermarkId);
        showUpload.Show = true;
        showUpload.Id = template?.ID ?? "";
        showUpload.Name = template?.Name ?? "";
        StateHasChanged();
    }
    /// <summary>
    /// Decides from the two flags returned by TemplateExists. Both true asks the user and returns
    /// their answer; the first true and the second false shows a message and refuses; the first
    /// false goes ahead without asking.
    /// </summary>
    async Task<bool> ConfirmCover(string watermarkId)
    {
        var c = await api.TemplateExists(watermarkId,Global.CurrentUser?.ID);
        if(c.Item1&&c.Item2)
        {
            var isConfirmed = await PopupService.ConfirmAsync("确认覆盖", "此模板已上传，确定覆盖？", Masa.Blazor.AlertTypes.Info);
            if (isConfirmed == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else if(c.Item1 && !c.Item2)
        {
            // The dialog only informs; its result is ignored and the upload is refused.
            await PopupService.ConfirmAsync("错误", "不能覆盖不是自己所有的模板，请另存为后再上传!", Masa.Blazor.AlertTypes.Info);
            return false;
        }else
        {
            return true;
        }
    }
    /// <summary>
    /// Asks before overwriting only when api.FolderExists reports a local copy; otherwise the
    /// download goes ahead at once.
    /// </summary>
    async Task<bool> ConfirmDownload(string watermarkId)
    {
        if (api.FolderExists(watermarkId))
        {

            var isConfirmed = await PopupService.ConfirmAsync("确认覆盖", "本地已下载模板，确认覆盖？", Masa.Blazor.AlertTypes.Info);
            if (isConfirmed == true)
            {
                return true;
            }
            else
            {
                return false;
            }
            
        }else
        {
            return true;
        }
    }

    /// <summary>
    /// After a successful download the local list is reloaded, so the new or replaced folder shows
    /// up as a card.
    /// </summary>
    private async void Download(string watermarkId)
    {
        if(!await ConfirmDownload(watermarkId))
        {
            return; 
        }
        loading = true;
        // When no user is signed in, an empty user ID is sent.
        var success = await api.Download(watermarkId, Global.CurrentUser?.ID ?? "");
        var message = "";
        var  severity = Masa.Blazor.AlertTypes.Success;
        if(success)
        {
            severity = Masa.Blazor.AlertTypes.Success;
            message = "下载成功";
            await InitTemplates();
        }
        else
        {
            severity = Masa.Blazor.AlertTypes.Error;
            message = "下载失败";
        }
        Common.ShowMsg(PopupService, message, severity) ;
        loading = false;
        StateHasChanged();
    }
    /// <summary>
    /// Works like Download but, after the reload, opens the editor on the canvas with the same ID.
    /// If no reloaded canvas has that ID, only the success message appears.
    /// </summary>
    private async void DownloadEdit(string watermarkId)
    {
        if (!await ConfirmDownload(watermarkId))
        {
            return;
        }
        loading = true;
        var success = await api.Download(watermarkId, Global.CurrentUser?.ID??"");
        var message = "";
        var severity = Masa.Blazor.AlertTypes.Success;
        if (success)
        {
            severity = Masa.Blazor.AlertTypes.Success;
            message = "下载成功";
            await InitTemplates();
            var canvas = wMTemplates.FirstOrDefault(c => c.ID == watermarkId);
            if (canvas != null)
            {
                EditTemplate(canvas);
            }
        }
        else
        {
            severity = Masa.Blazor.AlertTypes.Error;
            message = "下载失败";
        }
        Common.ShowMsg(PopupService, message, severity);
        loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Does nothing without a signed-in user. The entry is removed from ILikeTemplates without
    /// reading the result of the server call.
    /// </summary>
    private void DeleteILike(string watermarkId)
    {
        if (Global.CurrentUser == null || string.IsNullOrEmpty(Global.CurrentUser.ID))
        {
            return;
        }
        api.DeleteILike(Global.CurrentUser.ID,watermarkId);
        var res = ILikeTemplates.FirstOrDefault(x => x.WatermarkId == watermarkId);
        if(res != null)
        {
            ILikeTemplates.Remove(res);
            StateHasChanged();
        }
    }
    /// <summary>
    /// t is the same object held in ZipedTemplates, so flipping Visible changes that card's color
    /// and label on the next render.
    /// </summary>
    private async void TakeOffOnShop(WMZipedTemplate t)
    {
        if (Global.CurrentUser == null || string.IsNullOrEmpty(Global.CurrentUser.ID))
        {
            return;
        }
        // The flag changes only when the reply succeeds and its data is true; any other reply
        // leaves the card as it was.
        var res = await api.TakeOffOnWatermark(Global.CurrentUser.ID, t.WatermarkId);
        if(res.success && res.data)
        {
            t.Visible = !t.Visible;
            StateHasChanged();
        }
    }
    /// <summary>
    /// Closes the login dialog whatever flag LoginContent passes.
    /// </summary>
    void loginClosed(bool f)
    {
        showLogin = false;

    }
    /// <summary>
    /// Reads Name, Coin, Desc and Tags from the dialog result; a missing Coin becomes "0". Coin "5"
    /// gives 5 through Convert.ToInt32, and text that is not a number throws there.
    /// </summary>
    private async Task UploadClosed(dynamic data)
    {
        // A null result means the user cancelled the upload dialog: it closes and nothing is uploaded.
        if (data == null)
        {
            showUpload.Show = false;
            return;
        }
        loading = true;
        loadingMessage = "正在上传...";
        StateHasChanged();
        // Uses the ID stored in showUpload when the dialog was opened, not anything in the dialog
        // result.
        var response = await api.UploadWatermark(showUpload.Id, Convert.ToString(data.Name ?? ""), Convert.ToInt32(data.Coin ?? "0"), Convert.ToString(data.Desc ?? ""), Convert.ToString(data.Tags ?? ""));
        string message = "";
        Masa.Blazor.AlertTypes severity = Masa.Blazor.AlertTypes.Success;
        if (response.success)
        {
            // A successful upload whose data flag is false gets a suffix on the success message.
            message = "上传成功" + (!response.data ? "(缓存刷新失败)" : "");
        }else
        {
            severity =  Masa.Blazor.AlertTypes.Error;
            message = response.message?.content;
        }

        // The zip named after the template ID in the templates folder is deleted whether the
        // upload succeeded or not.
        var f = Global.AppPath.TemplatesFolder + showUpload.Id + ".zip";
        if (File.Exists(f))
        {
            File.Delete(f);
        }
        Common.ShowMsg(PopupService, message, severity);

        loading = false;
        // The dialog closes only after the response arrives and the message is shown.
        showUpload.Show = false;
        StateHasChanged();
    }
    /// <summary>
    /// Raises OnCloseEvt without awaiting it, when a handler is attached, so the parent is told the
    /// component is being removed.
    /// </summary>
    public void Dispose()
    {
        if (OnCloseEvt.HasDelegate)
        {
            OnCloseEvt.InvokeAsync();
        }
        
    }
}

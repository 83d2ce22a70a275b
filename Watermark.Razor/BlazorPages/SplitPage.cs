/*
 * Turns a semicolon-separated list of image paths from the route into one composed image, then
 * lets the user reorder, add, change direction and export. OnInitializedAsync fills Images and
 * Order from the route, stores a thumbnail URL per path in ImageUrlDic, and builds the first
 * preview. After that, every change to Order or horizon runs RefreshEditImage, which recomposes
 * from Order and replaces Src. SrcLoading is shared state: it swaps the save button for a spinner
 * and shows a full overlay. Export composes once more and saves the bytes through the client.
 */
using Masa.Blazor;
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Watermark.Razor.Components;
using Watermark.Razor.Parts;
using Watermark.Shared.Models;

namespace Watermark.Razor.BlazorPages;

[Microsoft.AspNetCore.Components.Layout(typeof(Components.Layout.MainLayout))]
[Route("/split/{names}")]
public class SplitPage : PStackPageBase
{

    [Parameter]
    public string names
    {
        get; set;
    }

    public List<string> Images
    {
        get; set;
    }


    [Inject]
    private IClientInstance ClientInstance
    {
        get; set;
    }

    [Inject]
    private IJSRuntime JSRuntime
    {
        get; set;
    }

    [Inject]
    private IWMWatermarkHelper helper
    {
        get; set;
    }

    [Inject]
    private IPopupService PopupService
    {
        get; set;
    }

    [Inject]
    private PageStackNavController NavController
    {
        get; set;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\n    .m-sortable {\n    display: flex;\n    }\n</style>\n");
        builder.OpenComponent<PStackPageBarInit>(1);
        builder.AddComponentParameter(2, "Title", "拼图");
        builder.AddComponentParameter(3, "Dense", true);
        builder.AddComponentParameter(4, "Flat", true);
        builder.AddComponentParameter(5, "CenterTitle", true);
        builder.AddComponentParameter(6, "ActionContent", (RenderFragment)(actionBuilder =>
        {
            // While a composition is running, the action slot shows only a spinner, so the save
            // sheet cannot be opened mid-refresh.
            if (SrcLoading)
            {
                actionBuilder.OpenComponent<MudBlazor.MudProgressCircular>(7);
                actionBuilder.AddComponentParameter(8, "Color", MudBlazor.Color.Secondary);
                actionBuilder.AddComponentParameter(9, "Indeterminate", true);
                actionBuilder.CloseComponent();
                return;
            }
            actionBuilder.OpenComponent<MButton>(10);
            actionBuilder.AddComponentParameter(11, "IconName", "mdi-content-save");
            actionBuilder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSave));
            actionBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\n");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "style", "padding: 0 24px;text-align:center;display:flex;height:100%;flex-direction:column");
        builder.OpenComponent<MCard>(16);
        builder.AddComponentParameter(17, "Style", "padding:16px;background:#E5E5E5;transition: height 0.5s;display:flex;height:calc(100% - 60px)");
        builder.AddComponentParameter(18, "Flat", true);
        builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<MImage>(20);
            cardBuilder.AddComponentParameter(21, "Contain", true);
            cardBuilder.AddComponentParameter(22, "Src", Src);
            cardBuilder.AddComponentParameter(23, "style", "width:100%;height:100%;");
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        // The direction toggle, add button and thumbnail strip appear only once Src holds a URL,
        // which means after the first composition has produced one.
        if (!string.IsNullOrEmpty(Src))
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "style", "height: 60px;display:flex;flex-direction:row;justify-content:flex-start;align-items:center;");
            builder.OpenComponent<IconButton>(26);
            builder.AddComponentParameter(27, "Color", "primary");
            // An orange icon marks horizontal mode, and an empty colour is passed in vertical
            // mode.
            builder.AddComponentParameter(28, "IconColor", horizon ? "orange" : "");
            builder.AddComponentParameter(29, "Icon", ICONS.DragHorizon);
            builder.AddComponentParameter(30, "Style", "width:48px !important;height:48px;");
            builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeDirection));
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\n            ");
            builder.OpenComponent<IconButton>(33);
            builder.AddComponentParameter(34, "Icon", ICONS.Add);
            builder.AddComponentParameter(35, "Color", "primary");
            builder.AddComponentParameter(36, "Style", "height:48px;width:48px !important;");
            builder.AddComponentParameter(37, "Class", "mx-1");
            builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddImage));
            builder.CloseComponent();
            builder.AddMarkupContent(39, "\n            ");
            builder.OpenComponent<MSortable<string>>(40);
            builder.AddComponentParameter(41, "Style", "height:100%;align-items: center;gap:4px;overflow-x:auto;scrollbar-width:none;");
            builder.AddComponentParameter(42, "Items", Images);
            // Each sortable item is keyed by its own path, and the same path is the ImageUrlDic
            // key used by ItemContent below.
            builder.AddComponentParameter(43, "ItemKey", new Func<string, string>(item => item));
            builder.AddComponentParameter(44, "Color", "accent");
            builder.AddComponentParameter(45, "Animation", 200);
            builder.AddComponentParameter(46, "Easing", "cubic-bezier(0, 0.55, 0.45, 1)");
            builder.AddComponentParameter(47, "Order", Order);
            // Assigning through the Order setter, rather than the field, is what makes a drag
            // reorder trigger a recomposition.
            builder.AddComponentParameter(48, "OrderChanged", EventCallback.Factory.Create<List<string>>(this, (List<string> value) =>
            {
                Order = value;
            }));
            builder.AddComponentParameter(49, "ItemContent", (RenderFragment<string>)(name => itemBuilder =>
            {
                // A path with no stored URL renders as an empty slot instead of throwing.
                if (ImageUrlDic.TryGetValue(name, out var url))
                {
                    itemBuilder.OpenComponent<MImage>(50);
                    itemBuilder.AddComponentParameter(51, "Src", url);
                    itemBuilder.AddComponentParameter(52, "Style", "height:48px;width:48px;object-fit:cover;border-radius:4px");
                    itemBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(53, "\n\n\n");
        builder.OpenComponent<MBottomSheet>(54);
        // Value and ValueChanged bind the sheet to openSave both ways. OpenSave sets it to true, a
        // successful Export sets it back to false, and closing the sheet by gesture updates it as
        // well.
        builder.AddComponentParameter(55, "Value", openSave);
        builder.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
        {
            openSave = value;
        }));
        builder.AddComponentParameter(57, "ChildContent", (RenderFragment)(sheetBuilder =>
        {
            sheetBuilder.OpenComponent<MSheet>(58);
            sheetBuilder.AddComponentParameter(59, "ChildContent", (RenderFragment)(panelBuilder =>
            {
                panelBuilder.OpenComponent<SavePanel>(60);
                panelBuilder.AddComponentParameter(61, "ExportEvent", EventCallback.Factory.Create(this, Export));
                panelBuilder.CloseComponent();
            }));
            sheetBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(62, "\n\n\n");
        builder.OpenComponent<MudBlazor.MudOverlay>(63);
        // The overlay follows SrcLoading, and ZIndex 99999 places it above the rest of the page
        // while an image is composed or exported.
        builder.AddComponentParameter(64, "Visible", SrcLoading);
        builder.AddComponentParameter(65, "DarkBackground", true);
        builder.AddComponentParameter(66, "Absolute", true);
        builder.AddComponentParameter(67, "ZIndex", 99999);
        builder.AddComponentParameter(68, "ChildContent", (RenderFragment)(overlayBuilder =>
        {
            overlayBuilder.OpenComponent<MudBlazor.MudPaper>(69);
            overlayBuilder.AddComponentParameter(70, "Width", "200px");
            overlayBuilder.AddComponentParameter(71, "Height", "200px");
            overlayBuilder.AddComponentParameter(72, "Elevation", 0);
            overlayBuilder.AddComponentParameter(73, "Style", "justify-content:center;display:flex;align-items:center;text-align:center;");
            overlayBuilder.AddComponentParameter(74, "ChildContent", (RenderFragment)(paperBuilder =>
            {
                paperBuilder.OpenComponent<MudBlazor.MudProgressCircular>(75);
                paperBuilder.AddComponentParameter(76, "Color", MudBlazor.Color.Primary);
                paperBuilder.AddComponentParameter(77, "Indeterminate", true);
                paperBuilder.AddComponentParameter(78, "Style", "margin: auto;");
                paperBuilder.CloseComponent();
            }));
            overlayBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        ClientInstance.SetColor("#F5F5F5");
        // Two separate Split calls give Images and Order separate list instances; for
        // "a.jpg;b.jpg", both contain ["a.jpg","b.jpg"]. This assignment goes through the setter,
        // so it also starts a RefreshEditImage run that is not awaited.
        Images = names.Split(';').ToList();
        this.Order = names.Split(';').ToList();

        foreach (var img in Images)
        {
            // The thumbnail path depends only on the file name, so two images with the same name
            // in different folders write to the same thumbnail file.
            var target = Global.AppPath.ThumbnailFolder + Path.GetFileName(img);
            await Global.WriteThumbnailImageAsync(img, target);
            var bin = await Global.GetBase64(target);
            // The dictionary key is the full original path, not the thumbnail path, so that it
            // matches the sortable ItemKey.
            ImageUrlDic[img] = await JSRuntime.InvokeAsync<string>("byteToUrl", bin);
        }
            // The first preview is composed from Images in route order, with horizon still false.
            var bytes = await helper.SplitImages(Images, horizon, true);
            Src = await JSRuntime.InvokeAsync<string>("byteToUrl", bytes);
}

/// <summary>
/// 选择图片
/// </summary>
private async void AddImage()
{
    // An empty result from the picker simply returns without any message.
    var file = await ClientInstance.PickAsync();
    // An image already in the list is not added twice: each list item is keyed by its path.
    if (string.IsNullOrEmpty(file) || Images.Contains(file))
        return;
    // If writing the thumbnail, encoding or URL conversion throws, the file is added to neither
    // Images nor Order, and the exception text is shown after the format message.
    try
    {
        var name = Path.GetFileName(file);
        var target = Global.AppPath.ThumbnailFolder + name;
        await Global.WriteThumbnailImageAsync(file, target);
        var bin = await Global.GetBase64(target);
        ImageUrlDic[file] = await JSRuntime.InvokeAsync<string>("byteToUrl", bin);
        // Appending to both lists keeps the strip items and the composition order in step.
        // Order.Add mutates the list without passing through the setter, so RefreshEditImage is
        // called explicitly here.
        Images.Add(file);
        Order.Add(file);
        await RefreshEditImage();
    }
        catch (Exception ex)
    {
            Common.ShowMsg(PopupService, "不支持的图片格式：" + ex.Message, AlertTypes.Error);
    }
}

private string _dropzone = "1";

private List<string> _order = new();

/// <summary>
/// This list is what gets composed and exported, so its sequence decides the image order. The
/// setter starts RefreshEditImage without awaiting it.
/// </summary>
public List<string> Order
{
    get
    { return _order; }
    set
    {
        _order = value;
        RefreshEditImage();
    }
}


/// <summary>
/// This holds the URL returned by byteToUrl for the latest composition, and stays empty until the
/// first one finishes.
/// </summary>
private string Src = "";

private Dictionary<string,string> ImageUrlDic = new();

private List<string> _dropzoneItems = new();

/// <summary>
/// Sets SrcLoading and re-renders before the await, so the spinner and overlay are visible during
/// SplitImages. Composition uses the current Order and horizon with true as the third argument. A
/// failure shows the error and keeps the previous Src, and the finally block always clears the
/// spinner and re-renders.
/// </summary>
public async Task RefreshEditImage()
{
    try
    {
        SrcLoading = true;
        StateHasChanged();
        var bytes = await helper.SplitImages(Order, horizon, true);
        Src = await JSRuntime.InvokeAsync<string>("byteToUrl", bytes);
    }
      catch (Exception ex)
        {
            Common.ShowMsg(PopupService, ex.Message, AlertTypes.Error);
        }
        finally
        {
        SrcLoading = false;
        StateHasChanged();
        }
    }

private bool SrcLoading = false;

private bool openSave;

/// <summary>
/// Starts in vertical mode and is flipped only by ChangeDirection.
/// </summary>
private bool horizon = false;

/// <summary>
/// Exports from the current Order with false as the third argument, unlike the preview's true.
/// On failure the error is shown, and finally always clears the spinner.
/// </summary>
private async void Export()
{
    try
    {
        ClientInstance.Haptic();
        SrcLoading = true;
        StateHasChanged();

        byte[] buffer = await helper.SplitImages(Order, horizon, false);

        // Each save uses a fresh GUID, so repeated exports get distinct names of the form DFX_
        // followed by the GUID.
        string guid = Guid.NewGuid().ToString();
        ClientInstance.Save(buffer, "DFX_" + guid);

        Common.ShowMsg(PopupService, "保存成功。", AlertTypes.Success);
        // The sheet closes only after a successful save; if saving fails, it stays open so the
        // user can retry.
        openSave = false;
    }
    catch (Exception ex)
    {
        Common.ShowMsg(PopupService, ex.Message, AlertTypes.Error);
    }
    finally
    {
        SrcLoading = false;
        StateHasChanged();
    }
}

/// <summary>
/// Only sets the flag; the EventCallback re-renders the page afterwards, which opens the bottom
/// sheet.
/// </summary>
private void OpenSave()
{
    ClientInstance.Haptic();
    openSave = true;
}

/// <summary>
/// The direction is flipped first, so the recomposition that follows already uses the new
/// orientation.
/// </summary>
private async void ChangeDirection()
{
    horizon = !horizon;
    await RefreshEditImage();
}
}

/*
 * Previews and exports watermarked photos using the template canvas named by the route's
 * templateId. The route's file list is turned into preview entries. A standard canvas gets one
 * entry per file, each with its own round-tripped copy of the template. Any other canvas type
 * keeps a single entry whose containers receive the files in order. The settings panels edit
 * CurrentTemplateCanvas directly. RefreshEditImage copies the selected entry's Exif and Path into
 * that canvas before rendering a preview, and Export re-renders every entry from the edited
 * template at full quality.
 */
using System.Collections.Concurrent;
using Watermark.Shared.Models;
using Watermark.Shared.Enums;
using Masa.Blazor.Presets;
using Watermark.Razor.Components;
using SkiaSharp;
using Masa.Blazor;
using Watermark.Razor.Components.Layout;
using Watermark.Shared;
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Watermark.Razor.BlazorPages;

/// <summary>
/// 编辑器
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/preview/{names}/{templateId}")]
public partial class PreviewPage : PStackPageBase
{
    #region 服务依赖

    [Inject] private LoadingService loadingService { get; set; }

    [Inject] private PageStackNavController NavController { get; set; }

    [Inject] private IClientInstance ClientInstance { get; set; }

    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private APIHelper api { get; set; }

    [Inject] private IWMWatermarkHelper helper { get; set; }

    [Inject] IPopupService PopupService { get; set; }
    [Inject] NavigationManager navigationManager { get; set; }

    [Inject] private IDialogService DialogService { get; set; }

    #endregion

    #region 属性

    private bool SrcLoading { get; set; }

    private bool openSave { get; set; }

    // 图片集合界面展开状态
    private bool _expanded = false;

    /// <summary>
    /// Only closing the panel (false) regenerates the preview, so edits made in the panel show up
    /// once it is dismissed; opening it renders nothing.
    /// </summary>
    public bool ShowSetting
    {
        get => showSetting;
        set
        {
            showSetting = value;
            if (!value)
            {
                RefreshEditImage();
            }
        }
    }

    private string cardStyle => @$"margin:8px 0px;background:{Colors.Gray.Lighten4}";

    // 设置面板
    private bool showSetting = false;
    // 水印内容设置面板
    private bool showRatio = false;
    // 控件设置面板
    private bool showControlSetting = false;
    // 画布设置面板
    private bool showCanvas = false;
    private WMText selectedText;
    private WMLogo selectedLogo;
    private bool openFontsDialog = false;
    private bool openLogoDialog = false;

    // 图片base64集合
    private ConcurrentDictionary<string, string> ImagesBase64 = new();

    // 预设比例
    private List<string> ratios = new List<string>() { "1:1", "16:9", "9:16", "3:2", "2:3", "4:3", "3:4", "21:9", "18:9", "1.85:1", "2.39:1" };

    /// <summary>
    /// Filled from Global.GetRatio during initialisation.
    /// </summary>
    private Dictionary<string, string> RatioBase64 = new();
    // 当前选择的容器
    private WMContainer SelectedContainer;
    // 当前选择的控件所在容器的层级（从一级开始，二级，三级）
    private int ContainerLevel;
    // 当前选择的控件
    private IWMControl SelectedControl;
    // 当前编辑的模板
    private WMCanvas CurrentTemplateCanvas;
    // 预览图集合
    [Parameter] public string names { get; set; }
    // 当前编辑的模板Id
    [Parameter] public string templateId { get; set; }

    /// <summary>
    /// For a standard canvas there is one entry per input file; otherwise exactly one entry, whose
    /// Canvas is CurrentTemplateCanvas itself.
    /// </summary>
    public List<WMTemplateList> Images { get; set; }

    private int selectedIndex { get; set; }
    // 当前编辑的图片
    public WMTemplateList CurrentImage { get; set; }

    /// <summary>
    /// The value must be a valid index into Images. Setting it switches CurrentImage and re-renders
    /// the preview for that image.
    /// </summary>
    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            selectedIndex = value;
            CurrentImage = Images[value];
            RefreshEditImage();
        }
    }

    #endregion

    /// <summary>
    /// InitImages and InitLogoCacheDic both read CurrentTemplateCanvas, so it must be assigned
    /// first. If the template is not found, the method returns early with Images still null, but
    /// the finally block still hides the loader and re-renders.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ClientInstance.SetColor("#F5F5F5");
        try
        {
            var cvs = await Global.GetCanvas(templateId);
            if (cvs == null)
            {
                return;
            }
            CurrentTemplateCanvas = cvs;

            await InitImages(names, templateId);
            RatioBase64 = Global.GetRatio();
            await InitLogoCacheDic();
            SelectedContainer = CurrentTemplateCanvas.Children.FirstOrDefault();
            api.PageVisitRecord(ProgramPage.Preview, Global.Device);
        }
        catch (Exception ex)
        {
            Common.ShowMsg(PopupService, ex.Message, AlertTypes.Error);
        }
        finally
        {
            loadingService.Hide();
            StateHasChanged();
        }
    }

    private async Task InitImages(string names, string templateId)
    {
        // Each ';'-separated segment is treated as a full file path. Split always yields at least
        // one element, so the standard branch below always has an image for First.
        string[] fileNames = names.Split(';');
        Images = new List<WMTemplateList>();

        if (!Directory.Exists(Global.AppPath.ThumbnailFolder))
        {
            Directory.CreateDirectory(Global.AppPath.ThumbnailFolder);
        }
        if (CurrentTemplateCanvas.CanvasType == CanvasType.Standard)
        {
            foreach (var fullPath in fileNames)
            {
                var img = new WMTemplateList();

                // The template goes through CanvasSerialize and ReadConfig for each file, so every
                // entry carries its own Path and Exif. The Exif is keyed by that canvas's ID.
                var cvs = Global.ReadConfig(Global.CanvasSerialize(CurrentTemplateCanvas));
                cvs.Path = fullPath;
                img.Canvas = cvs;
                img.Canvas.Exif[cvs.ID] = await ExifHelper.ReadImageAsync(fullPath);

                img.ID = cvs.ID;
                img.Path = fullPath;
                Global.CheckImageExtension(fullPath);
                // The thumbnail name is only the file name, so two inputs with the same name in
                // different folders share one thumbnail file.
                string destFileName = Global.AppPath.ThumbnailFolder + Path.GetFileName(fullPath);
                await Global.WriteThumbnailImageAsync(fullPath, destFileName);
                Images.Add(img);
            }

            CurrentImage = Images.First();
        }
        else
        {
            // Exif is keyed by container ID. The canvas ID gets default metadata because it has no
            // photo of its own.
            var exifDic = new Dictionary<string, Dictionary<string, string>>();
            exifDic[CurrentTemplateCanvas.ID] = ExifHelper.DefaultMeta;
            int photoIndex = 0;
            foreach (var c in CurrentTemplateCanvas.Children)
            {
                // Files are handed out in order to containers not marked FixImage, and fixed
                // containers are skipped without using up a file. For example, children [A,
                // B(fixed), C] with files [x, y] give A=x and C=y. Extra files are ignored, and
                // extra containers keep their existing Path.
                if (photoIndex <= fileNames.Count() - 1)
                {
                    if (c.ContainerProperties.FixImage)
                        continue;
                    c.Path = fileNames.Skip(photoIndex).Take(1).First();
                    photoIndex += 1;
                    exifDic[c.ID] = await ExifHelper.ReadImageAsync(c.Path);
                }
            }
            CurrentImage = new WMTemplateList();
            CurrentTemplateCanvas.Exif = exifDic;
            CurrentImage.Canvas = CurrentTemplateCanvas;
            CurrentImage.ID = CurrentImage.Canvas.ID;
            Images = new List<WMTemplateList>(1) { CurrentImage };
        }
        // Only the first preview is produced here; later previews come from RefreshEditImage.
        var bytes = await helper.GenerationAsync(CurrentImage.Canvas, preview: true);
        CurrentImage.Src = await JSRuntime.InvokeAsync<string>("byteToUrl", bytes);
    }

    /// <summary>
    /// On cancel nothing is changed. On confirm, only Exifs and BindedContainerId are copied back
    /// onto the caller's mText, and then the preview is re-rendered.
    /// </summary>
    private async void OpenExifDialog(WMText mText)
    {
        var parameters = new DialogParameters<ExifConfig>();
        parameters.Add(x => x.mText, mText);
        // Only non-fixed containers plus the canvas itself are offered as Exif sources. Reversing
        // the enumeration moves the canvas entry, which was added last, to the front.
        var containers = CurrentImage.Canvas.Children.Where(x => !x.ContainerProperties.FixImage).ToDictionary(k => k.ID, v => v.Name);
        containers[CurrentImage.Canvas.ID] = CurrentImage.Canvas.Name;
        parameters.Add(x => x.ContainerId2Name, containers.Reverse().ToDictionary());
        parameters.Add(x => x.CanvasType, CurrentImage.Canvas.CanvasType);
        var options = new DialogOptions { NoHeader = true, MaxWidth = MaxWidth.ExtraLarge };
        var dialog = DialogService.Show<ExifConfig>("", parameters, options);
        var result = await dialog.Result;
        if (!result.Canceled)
        {
            var editedText = (WMText)result.Data;
            mText.Exifs = editedText.Exifs;
            mText.BindedContainerId = editedText.BindedContainerId;
            RefreshEditImage();
            StateHasChanged();
        }
    }

    /// <summary>
    /// The picked file's metadata replaces the entry stored under the canvas ID. On a multi-photo
    /// canvas that is the slot that held the default metadata.
    /// </summary>
    private async void SelectSourceImageExif()
    {
        var infilePath = await ClientInstance.PickAsync();
        if (infilePath == null)
            return;
        try
        {
            CurrentImage.Canvas.Exif[CurrentImage.Canvas.ID] = ExifHelper.ReadImage(infilePath);
            RefreshEditImage();
        }
        catch (Exception e)
        {
            Common.ShowMsg(PopupService, "不支持的图片格式：" + e.Message, AlertTypes.Error);
        }
    }

    private async void OpenFullExifInfo()
    {
        var parameters = new DialogParameters<ExifInfo>();
        // Shows the first stored Exif set and falls back to default metadata when none is stored.
        var exifs = CurrentImage.Canvas.Exif.Any() ? CurrentImage.Canvas.Exif.FirstOrDefault().Value : ExifHelper.DefaultMeta;
        parameters.Add(x => x.Exifs, ExifHelper.ReadAllExif(exifs));
        var options = new DialogOptions { NoHeader = true, MaxWidth = MaxWidth.ExtraLarge };
        var dialog = DialogService.Show<ExifInfo>("", parameters, options);
        await dialog.Result;
    }

    // 刷新预览图
    public async void RefreshEditImage()
    {
        SrcLoading = true;
        StateHasChanged();
        try
        {
            // The settings panels edit CurrentTemplateCanvas, so the selected image's Exif and
            // Path are pushed into it before rendering. In the multi-photo branch
            // CurrentImage.Path is never set, so the template's Path becomes null here.
            CurrentTemplateCanvas.Exif = CurrentImage.Canvas.Exif;
            CurrentTemplateCanvas.Path = CurrentImage.Path;
            var bytes = await helper.GenerationAsync(CurrentTemplateCanvas, preview: true);
            // The previous preview URL is passed to Global.RevokeUrl before Src is replaced.
            if (!string.IsNullOrEmpty(CurrentImage.Src))
                await Global.RevokeUrl(JSRuntime, CurrentImage.Src);
            CurrentImage.Src = await Global.Byte2Url(JSRuntime, bytes);
            // Dropping the reference before the GC.Collect in finally lets the rendered buffer be
            // reclaimed.
            bytes = null;
        }
        catch (Exception e)
        {
            Common.ShowMsg(PopupService, e.Message, AlertTypes.Error);
        }
        finally
        {
            SrcLoading = false;
            StateHasChanged();
            GC.Collect();
        }
    }

    #region 底部按钮

    private void GoBackClick()
    {
        ClientInstance.Haptic();
        NavController.Pop();
    }

    // 保存图片
    private async void Export()
    {
        try
        {
            ClientInstance.Haptic();
            openSave = false;
            // The loader stays up through the loop; it is hidden on success and in the catch below.
            loadingService.Show(0);
            StateHasChanged();
            int number = 1;
            foreach (var item in Images)
            {
                // The counter is post-incremented, so with 3 images the messages read 1, 2, then 3
                // of 3.
                loadingService.Show(0, "导出中", $"共{Images.Count}张，目前第{number++}张");
                // Each export starts from a fresh round-trip of the edited template, so panel
                // changes apply to every image. Only Path and Exif come from the item, and
                // preview: false requests the full render.
                var currentCanvas = Global.ReadConfig(Global.CanvasSerialize(CurrentTemplateCanvas));
                currentCanvas.Path = item.Path;
                currentCanvas.Exif = item.Canvas.Exif;
                var bytes = await helper.GenerationAsync(currentCanvas, preview: false);
                // GetFileNameWithoutExtension returns null only for a null path, and only then is
                // a GUID used as the file name.
                var name = Path.GetFileNameWithoutExtension(item.Canvas.Path) ?? Guid.NewGuid().ToString();
                ClientInstance.Save(bytes, name);
                StateHasChanged();
            }
            loadingService.Hide();
            Common.ShowMsg(PopupService, "保存成功。", AlertTypes.Success);
            openSave = false;
            StateHasChanged();

        }
        catch (Exception e)
        {
            loadingService.Hide();
            Common.ShowMsg(PopupService, e.Message, AlertTypes.Error);
        }

    }
    #endregion

    #region 初始化Logo Base64

    /// <summary>
    /// Collects image bytes keyed as follows: "default" for the template's default.jpg, each
    /// container's ID for its Path, and each logo's ID. Logos are found directly in a container and
    /// one level down in nested containers; deeper levels are not visited. Each byte array is then
    /// turned into a URL through byteToUrl and stored in ImagesBase64.
    /// </summary>
    private async Task InitLogoCacheDic()
    {

        ConcurrentDictionary<string, byte[]> dic = new();

        string defaultImgPath = Path.Combine(Global.AppPath.TemplatesFolder, CurrentTemplateCanvas.ID, "default.jpg");
        Global.ImageFile2Base64(dic, defaultImgPath, "default");
        string folder = Global.AppPath.TemplatesFolder + CurrentTemplateCanvas.ID + Path.DirectorySeparatorChar;
        CurrentTemplateCanvas.Children.ForEach(c =>
        {
            if (!string.IsNullOrEmpty(c.Path))
            {
                Global.ImageFile2Base64(dic, folder + c.Path, c.ID);
            }

            c.Controls.ForEach(x =>
            {
                if (x is WMLogo logo)
                    Global.ImageFile2Base64(dic, folder + logo.Path, logo.ID);
                else if (x is WMContainer container)
                {
                    container.Controls.ForEach(z =>
                    {
                        if (z is WMLogo nestedLogo)
                        {
                            Global.ImageFile2Base64(dic, folder + nestedLogo.Path, nestedLogo.ID);
                        }
                    });
                }
            });
        });

        foreach (var item in dic)
        {
            ImagesBase64[item.Key] = await JSRuntime.InvokeAsync<string>("byteToUrl", item.Value);
        }
    }

    #endregion

    #region 事件处理
    // 设置面板展开
    private void ExpandSwitch()
    {
        ClientInstance.Haptic();
        _expanded = !_expanded;
    }

    private void SelectLocalFont(WMText mText)
    {
        ClientInstance.Haptic();
        selectedText = mText;
        openFontsDialog = true;
    }

    private void OpenLogoDialog(WMLogo mLogo)
    {
        ClientInstance.Haptic();
        selectedLogo = mLogo;
        openLogoDialog = true;
    }

    // 设置图片比例
    private void SetLengthWidthRatio(string v)
    {
        ClientInstance.Haptic();
        CurrentTemplateCanvas.LengthWidthRatio = v;
        // 单图按画幅的比例输出（拼图用下面的尺寸）
        CurrentTemplateCanvas.FrameProperties.Enabled = true;
        var wh = v.Split(":");
        double x = Convert.ToDouble(wh[0]);
        double y = Convert.ToDouble(wh[1]);
        var unit = 6000 / x;

        CurrentTemplateCanvas.CustomWidth = 6000;
        CurrentTemplateCanvas.CustomHeight = (int)(unit * y);
        StateHasChanged();
    }

    // 切换到画布设置
    private void OpenCanvas()
    {
        ClientInstance.Haptic();
        showRatio = false;
        showCanvas = true;
        showControlSetting = false;
        ShowSetting = true;
    }

    // 切换到容器或者控件
    private void OpenControlSetting(IWMControl control)
    {
        ClientInstance.Haptic();
        showRatio = false;
        showControlSetting = true;
        SelectedControl = control;
        ShowSetting = true;
        showCanvas = false;
        StateHasChanged();
    }


    private void SelectFontCallback(KeyValuePair<string, string> pair)
    {
        ClientInstance.Haptic();
        if (selectedText == null)
            return;
        selectedText.FontFamily = pair.Key;
        openFontsDialog = false;
        StateHasChanged();
    }

    private void SelectLogoCallback(KeyValuePair<string, string> pair)
    {
        ClientInstance.Haptic();
        if (selectedLogo == null)
            return;
        // The chosen URL is stored under both the picked key and the logo's ID, so lookups by
        // either resolve. The logo's Path now refers to the picked key.
        ImagesBase64[pair.Key] = pair.Value;
        selectedLogo.Path = pair.Key;
        ImagesBase64[selectedLogo.ID] = pair.Value;
        openLogoDialog = false;
        StateHasChanged();
    }

    private void OpenSave()
    {
        ClientInstance.Haptic();
        openSave = true;
    }

    private void OpenRatio()
    {
        ClientInstance.Haptic();
        ShowSetting = true;
        showRatio = true;
        showControlSetting = false;


    }

    private void SelectContainer(WMContainer container, int level)
    {
        ClientInstance.Haptic();
        SelectedContainer = container;
        ContainerLevel = level;
    }

    /// <summary>
    /// Same ratio arithmetic as SetLengthWidthRatio, but without haptics, without enabling the
    /// frame and without re-rendering.
    /// </summary>
    private void LengthWidthRatioChanged(string v)
    {
        CurrentTemplateCanvas.LengthWidthRatio = v;
        var wh = v.Split(":");
        double x = Convert.ToDouble(wh[0]);
        double y = Convert.ToDouble(wh[1]);
        var unit = 6000 / x;

        CurrentTemplateCanvas.CustomWidth = 6000;
        CurrentTemplateCanvas.CustomHeight = (int)(unit * y);
    }

    #endregion

    #region 设置默认图片
    /// <summary>
    /// Overwrites the template's default.jpg with a thumbnail of the picked file, then reloads it
    /// to replace the "default" URL used by the page. The template folder is created before the
    /// empty-path check, so it may be created even when nothing is written.
    /// </summary>
    private async void SelectDefaultImage()
    {
        var filepath = await ClientInstance.PickAsync();
        if (filepath != null)
        {
            string folder = Global.AppPath.TemplatesFolder + CurrentTemplateCanvas.ID;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            if (string.IsNullOrEmpty(filepath))
            {
                return;
            }
            ConcurrentDictionary<string, byte[]> dic = new();
            string toPath = folder + Path.DirectorySeparatorChar + "default.jpg";
            Global.WriteThumbnailImage(SKBitmap.Decode(filepath), toPath);
            Global.ImageFile2Base64(dic, toPath, "default");
            ImagesBase64["default"] = await JSRuntime.InvokeAsync<string>("byteToUrl", dic.First().Value);
            StateHasChanged();
        }
    }
    #endregion
}

/*
 * Code-behind for an export dialog that hands the image list back to its parent and offers a
 * select-all toggle, plus the resolution and quality choices. On init it points the shared output
 * path at the app's output folder. Select-all writes the same checked state to every image, and
 * Save returns that same list through OnClose.
 */
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SkiaSharp;
using Watermark.Shared.Models;
namespace Watermark.Razor.Components;


public partial class ExportDialog
{
    [Parameter]
    public EventCallback<List<WMTemplateList>> OnClose { get; set; }

    [Parameter]
    public List<WMTemplateList> Images { get; set; }

    [Parameter]
    public Action OpenFolderAction { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // This runs each time the dialog is created, so any earlier output path is reset to the
        // app's output folder before the first render.
        Global.OutPutPath = Global.AppPath.OutputFolder;
    }

    private void Save()
    {
        // With no bound handler nothing is returned. The call isn't awaited, so Save returns
        // before the parent finishes.
        if (OnClose.HasDelegate)
            OnClose.InvokeAsync(Images);
    }

    private void OpenFolder()
    {
        OpenFolderAction.Invoke();
        StateHasChanged();
    }

    public EventCallback<bool> EventCallback { get; set; }
    private bool CheckAll = false;
    private void Changed(bool e)
    {
        CheckAll = e;
        // When Images is null only CheckAll changes; otherwise every image's IsChecked is set to
        // the new value.
        Images?.ForEach(x => x.IsChecked = e);
        StateHasChanged();
    }

    List<KeyValuePair<string, string>> resolutions = new List<KeyValuePair<string, string>> {  new KeyValuePair<string, string>("default", "原图"),new KeyValuePair<string, string>("1080", "1080P"),new KeyValuePair<string, string>("2160", "4K") };
    /// <summary>
    /// The keys 100, 85 and 70 are quality levels, each paired with its display label.
    /// </summary>
    List<KeyValuePair<int, string>> quality = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(100, "原图"), new KeyValuePair<int, string>(85, "高"), new KeyValuePair<int, string>(70, "中") };

    [Inject]
    private Masa.Blazor.IPopupService PopupService { get; set; }
}

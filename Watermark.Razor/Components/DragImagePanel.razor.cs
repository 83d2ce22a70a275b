/*
 * Renders a scrollable, wrapping grid of image cards from the Images list. Each card shows one
 * template's Src and hands that template to the parent through ClickImageEvt when clicked.
 * Drag-over, drag-leave and drop events on the container call the page-level JavaScript function
 * updateDropAreaStyle through the injected runtime, and they keep IsDragActive in step. That
 * function must be defined in the page's scripts for these handlers to complete.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components;

public class DragImagePanel : ComponentBase
{
    /// <summary>
    /// Receives the WMTemplateList item whose card was clicked.
    /// </summary>
    [Parameter]
    public EventCallback<WMTemplateList> ClickImageEvt { get; set; }

    /// <summary>
    /// 图片集
    /// </summary>
    List<WMTemplateList> Images = new List<WMTemplateList>();


    private ElementReference dropZone;
    /// <summary>
    /// Set to true on every dragover and back to false on dragleave or drop.
    /// </summary>
    private bool IsDragActive = false;

    /// <summary>
    /// Sequence numbers are constants, as render-tree diffing expects. Each loop pass reuses 6 to
    /// 18 and no key is set, so cards are matched to list items by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:flex;justify-content:flex-start;height:100%;overflow-y:auto;flex-wrap:wrap;");
        builder.AddAttribute(2, "id", "dropArea");
        builder.AddAttribute(3, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragOver));
        builder.AddAttribute(4, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragLeave));
        builder.AddAttribute(5, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, HandleDrop));
        foreach (var file in Images)
        {
            builder.OpenComponent<MCard>(6);
            builder.AddComponentParameter(7, "Elevation", (StringNumber)0);
            builder.AddComponentParameter(8, "Height", (StringNumber)190);
            builder.AddComponentParameter(9, "Width", (StringNumber)190);
            builder.AddComponentParameter(10, "Class", "ma-1 hover pa-1");
            // The lambda captures the foreach variable, which is a fresh variable on each pass, so
            // each card's click passes its own template.
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<MImage>(12);
                childBuilder.AddComponentParameter(13, "Src", file.Src);
                childBuilder.AddComponentParameter(14, "Width", (StringNumber)"100%");
                childBuilder.AddComponentParameter(15, "Height", (StringNumber)"100%");
                childBuilder.AddComponentParameter(16, "Contain", true);
                childBuilder.AddComponentParameter(17, "Style", "cursor: pointer;");
                childBuilder.AddComponentParameter(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickImage(file)));
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// 点击图片
    /// </summary>
    /// <param name="template"></param>
    private void ClickImage(WMTemplateList template)
    {
        // If the parent bound no handler, a click does nothing.
        if (ClickImageEvt.HasDelegate)
        {
            ClickImageEvt.InvokeAsync(template);

        }
    }

    private async Task HandleDragOver(DragEventArgs e)
    {
        IsDragActive = true;
        // Passes "drag-over" to the script to highlight the area; the leave and drop handlers pass
        // an empty string instead.
        await JS.InvokeVoidAsync("updateDropAreaStyle", "drag-over");
    }

    private async Task HandleDragLeave(DragEventArgs e)
    {
        IsDragActive = false;
        await JS.InvokeVoidAsync("updateDropAreaStyle", "");
    }

    private async Task HandleDrop(DragEventArgs e)
    {
        // The highlight is cleared before the files are inspected, so it resets even when nothing
        // was dropped.
        IsDragActive = false;
        await JS.InvokeVoidAsync("updateDropAreaStyle", "");
        var files = e.DataTransfer.Files;
        if (files.Length > 0)
        {
            // 这里只处理第一个文件
            var file = files[0];
        }
    }
    private async Task<string> ReadFileContentAsync(IBrowserFile file)
    {
        // Caps the read at 1,048,576 bytes (1 MiB); the whole stream is then read back as a single
        // text string.
        using var stream = file.OpenReadStream(1048576);
        using var reader = new StreamReader(stream);
        return await reader.ReadToEndAsync();
    }

    /// <summary>
    /// 注入js实例
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; }

}

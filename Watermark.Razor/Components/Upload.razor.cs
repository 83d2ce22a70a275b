/*
 * Shows imported photos as clickable cards and imports new ones picked through a hidden multi-file
 * input. After the first render a JS module is loaded and given the container, the input's element
 * and a .NET reference, and the object it returns is disposed with the component. Each chosen file
 * is saved to a temp folder, read for EXIF, thumbnailed and appended to Images with a source built
 * by a JS call. Meanwhile LoadingEvt reports a busy flag, message and percentage to the parent.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.PortableExecutable;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components;

public class Upload : ComponentBase, IAsyncDisposable
{
    [Inject] private IPopupService PopupService { get; set; }
    [Inject] private IJSRuntime JS { get;set; }

    /// <summary>
    /// Imported entries are appended to this list instance directly, so a list supplied by the
    /// parent receives them too.
    /// </summary>
    [Parameter] public List<WMTemplateList> Images { get; set; } = [];
    [Parameter] public EventCallback<WMTemplateList> ClickImageEvt { get; set; }
     /// <summary>
     /// Item1 is the busy flag, Item2 the status text and Item3 the percent done.
     /// </summary>
     [Parameter] public EventCallback<Tuple<bool, string,int>> LoadingEvt { get; set; }

    protected ElementReference UploadElement { get; set; }
    private DotNetObjectReference<Upload> wrapper;
    private IJSObjectReference module;
    private IJSObjectReference dropInstance;
    protected InputFile inputFile { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "flex:1;display:flex;justify-content:flex-start;height:100%;overflow-y:auto;flex-wrap:wrap;");
        // The captured reference is only valid after the first render, which is why the JS init
        // waits for OnAfterRenderAsync.
        builder.AddElementReferenceCapture(2, element => UploadElement = element);
        foreach (var file in Images)
        {
            builder.OpenComponent<MCard>(3);
            builder.AddComponentParameter(4, "Elevation", (StringNumber)0);
            builder.AddComponentParameter(5, "Height", (StringNumber)190);
            builder.AddComponentParameter(6, "Width", (StringNumber)190);
            builder.AddComponentParameter(7, "Class", "mx-1 my-1");
            builder.AddComponentParameter(8, "Outlined", true);
            builder.AddComponentParameter(9, "Style", "border-radius:8px;border:1px solid rgba(0,0,0,0.08);");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MImage>(11);
                card.AddComponentParameter(12, "Src", file.Src);
                card.AddComponentParameter(13, "Width", (StringNumber)"100%");
                card.AddComponentParameter(14, "Height", (StringNumber)"100%");
                card.AddComponentParameter(15, "Contain", true);
                card.AddComponentParameter(16, "Style", "cursor: pointer;");
                card.AddComponentParameter(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClickImage(file)));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.OpenComponent<InputFile>(18);
        builder.AddComponentParameter(19, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnChange));
        builder.AddComponentParameter(20, "class", "form-control");
        builder.AddComponentParameter(21, "multiple", true);
        // The input is hidden, and its element is handed to the JS init alongside the container.
        builder.AddComponentParameter(22, "style", "display:none;");
        builder.AddComponentReferenceCapture(23, component => inputFile = (InputFile)component);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            module = await JS.InvokeAsync<IJSObjectReference>("import", "./js/init.js");
            wrapper = DotNetObjectReference.Create(this);
            dropInstance = await module.InvokeAsync<IJSObjectReference>("init", wrapper, UploadElement, inputFile.Element);
        }
    }

    protected async Task OnChange(InputFileChangeEventArgs e)
    {
        try
        {
            int count = 0;
            // At most 100 files are accepted. Selecting more makes this call throw into the catch,
            // so a popup shows and nothing is imported.
            var selectedFiles = e.GetMultipleFiles(100);
            InvokeLoading(true, $"正在导入图片，一共{selectedFiles.Count}, 当前第1个...", 0);
            if (!Directory.Exists(Global.AppPath.ThumbnailFolder))
            {
                Directory.CreateDirectory(Global.AppPath.ThumbnailFolder);
            }
            foreach (var file in selectedFiles)
            {
                await OnSubmit(file);
                // Progress is reported after each file. With 3 files it reads 33, 66 and 100,
                // because the int cast truncates 33.33 and 66.66. The call is not awaited, so the
                // loop continues while the parent handles it.
                InvokeLoading(true, $"正在导入图片，一共{selectedFiles.Count}, 当前第{++count}个...", (int)((count * 100.00) / selectedFiles.Count));
            }
            InvokeLoading(false, $"导入完成", 100);
        }
        catch (Exception ex)
        {
            Common.ShowMsg(this.PopupService,ex.Message,AlertTypes.Error);
        }
        finally
        {
            // Runs even after an error, so entries added before the failure still render.
            StateHasChanged();
        }
    }

    protected async Task OnSubmit(IBrowserFile file)
    {
        try
        {
            // Only names ending in "pg" or "jpeg" are kept, which covers .jpg and .jpeg; anything
            // else is skipped silently.
            if (file == null || !(file.Name.ToLower().EndsWith("pg") || file.Name.ToLower().EndsWith("jpeg")))
            {
                return;
            }
            // Strips any directory part from the browser-supplied name. Two files with the same
            // name map to one path, and FileMode.Create overwrites the earlier copy.
            string fileName = Path.GetFileName(file.Name);
            string path = Path.Combine(Global.AppPath.ThumbnailFolder, "temp", fileName);
            string dir = Path.Combine(Global.AppPath.ThumbnailFolder, "temp");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            //保存原始图片
            await using (FileStream fs = new(path, FileMode.Create))
            {
                // Passing the file's own size as the limit lifts OpenReadStream's default maximum,
                // so large photos are not cut off by the stream.
                await using (var stream = file.OpenReadStream(file.Size))
                {
                    await stream.CopyToAsync(fs);
                }
            }
            //读取EXIF
            WMCanvas canvas = new();
            canvas.Path = path;
            canvas.Exif[canvas.ID] = await ExifHelper.ReadImageAsync(path);
            //保存缩略图
            await Task.Run(() =>
            {
                string destFilePath = Global.AppPath.ThumbnailFolder +  fileName;
               Global.WriteThumbnailImage(path, destFilePath);
            });
            //图像转换为Base64
            byte[] img = await Global.GetBase64(path);
            Images.Add(new WMTemplateList()
            {
                Canvas = canvas,
                Src = await JS.InvokeAsync<string>("byteToUrl", img),
                ID = canvas.ID,
                Path=path
            });
        }
        catch (Exception ex)
        {
            // A failing file only shows a popup and returns, so OnChange carries on with the next
            // file and still counts it in the progress.
            Common.ShowMsg(this.PopupService, ex.Message, AlertTypes.Error);
        }
    }

    private void InvokeLoading(bool busy,string message,int percent)
    {
        if (LoadingEvt.HasDelegate)
        {
            LoadingEvt.InvokeAsync(Tuple.Create(busy,message,percent));
        }
    }

    [JSInvokable]
    public void DropAlert(string msg)
    {
        StateHasChanged();
    }

    async ValueTask IAsyncDisposable.DisposeAsync()
    {
        // The JS instance is told to dispose first, then its reference, the .NET reference and the
        // module are released. Each of these stays null if the first-render init never ran.
        if (dropInstance != null)
        {
         await  dropInstance.InvokeVoidAsync("dispose");
         await dropInstance.DisposeAsync();
        }
        wrapper?.Dispose();
        if (module != null) 
            await module.DisposeAsync();
    }

    private void ClickImage(WMTemplateList tp)
    {
        if (this.ClickImageEvt.HasDelegate)
        {
            this.ClickImageEvt.InvokeAsync(tp);
        }
    }
}

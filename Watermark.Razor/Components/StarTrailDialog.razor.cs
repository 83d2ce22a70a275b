/*
 * Dialog component that holds a chosen star-trail blend mode and brightness, and hands them to the
 * parent through callbacks on confirm or cancel.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components;

public partial class StarTrailDialog : ComponentBase
{
    [Parameter] public EventCallback<(StarTrailBlendMode Mode, float Brightness)> OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    private StarTrailBlendMode selectedMode = StarTrailBlendMode.Lighten;
    private int brightness = 100;

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // Shared global state, overwritten each time a dialog instance initializes.
        Global.OutPutPath = Global.AppPath.OutputFolder;
    }

    private async Task Confirm()
    {
        if (OnConfirm.HasDelegate)
        {
            // The int brightness widens to the tuple's float, so the default 100 arrives as 100f.
            await OnConfirm.InvokeAsync((selectedMode, brightness));
        }
    }

    private async Task Cancel()
    {
        if (OnCancel.HasDelegate)
        {
            await OnCancel.InvokeAsync();
        }
    }
}

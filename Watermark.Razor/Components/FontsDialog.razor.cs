/*
 * Loads fonts on a background task and returns the picked pair to the parent through OnClose.
 * After the injected design service imports a local font for this ID, the list is reloaded.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components;

public partial class FontsDialog
{
    [Parameter]
    public string ID { get ; set; }


    [Parameter]
    public EventCallback<KeyValuePair<string, string>> OnClose { get; set; }

    Dictionary<string, string> Fonts = new Dictionary<string, string>();

    void Click(KeyValuePair<string, string> pair) 
    {
        if (OnClose.HasDelegate)
            OnClose.InvokeAsync(pair);
    }

    protected async override Task OnInitializedAsync()
    {
        Fonts = await Task.Run(() => 
        {
            return Global.ReadFont();
        });
    }

    async void ImportLocalFont()
    {
        if (design == null)
            return;
        await design.ImportFontEvt.Invoke(ID);

        Fonts = await Task.Run(() =>
        {
            return Global.ReadFont();
        });
        // Fonts is reassigned after an await inside an async void handler, so the dialog is
        // re-rendered explicitly.
        StateHasChanged();
    }

    [Inject]
    WMDesignFunc design { get; set; }

}

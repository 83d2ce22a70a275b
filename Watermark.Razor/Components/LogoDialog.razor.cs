/*
 * Code-behind for a MudBlazor dialog that returns the clicked key/value pair as its result through
 * the cascaded MudDialogInstance. It declares options for the widest size with no header.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System.Collections.Concurrent;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components
{
    public partial class LogoDialog : ComponentBase
    {
        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        private void Click(System.Collections.Generic.KeyValuePair<string, string> pair)
        {
            // Close with a value finishes the dialog, and whoever awaits the dialog's result
            // receives this pair.
            MudDialog.Close<System.Collections.Generic.KeyValuePair<string, string>>(pair);
        }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        private DialogOptions DialogOptions { get; set; } = new DialogOptions() { MaxWidth = MaxWidth.ExtraExtraLarge, NoHeader = true };

        private ConcurrentDictionary<string, string> Logoes = new ConcurrentDictionary<string, string>();
    }
}

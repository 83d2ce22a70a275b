/*
 * Code-behind for a component that edits the font style given by its parent and loads a
 * name-to-name font dictionary when it initializes.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components
{
    public partial class FontStyleComp : ComponentBase
    {
        [Parameter]
        public WMFontStyle fStyle { get; set; }

        private Dictionary<string, string> Fonts = new Dictionary<string, string>();
        protected override async Task OnInitializedAsync()
        {
            // Global.ReadFont runs on a thread-pool thread through Task.Run, and Fonts stays empty
            // until that read finishes.
            Fonts = await Task.Run(() =>
            {
                return Global.ReadFont();
            });
        }
    }
}

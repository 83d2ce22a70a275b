/*
 * Shows font preview images in a wrapping grid, two per row, and reports which one the user taps.
 * OnInitializedAsync loads the font dictionary from Global.ReadFont on the thread pool. Each
 * entry's value becomes an image source, and a tap sends the whole key/value pair to the parent
 * through OnImageTouched. Until loading finishes the grid renders empty, and Blazor renders again
 * once the awaited task completes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Watermark.Razor.BlazorPages
{
    public class FontsDialog : ComponentBase
    {
        /// <summary>
        /// Starts empty rather than null, so the first render can enumerate it even if it runs
        /// before loading finishes.
        /// </summary>
        Dictionary<string, string> Fonts = new Dictionary<string, string>();

        [Parameter]
        public EventCallback<KeyValuePair<string, string>> OnImageTouched { get; set; }

        /// <summary>
        /// Skips the call when no parent handler is bound. Otherwise it awaits the parent's
        /// handling of the tapped pair.
        /// </summary>
        private async Task Click(KeyValuePair<string, string> pair)
        {
            if (OnImageTouched.HasDelegate)
            {
                await OnImageTouched.InvokeAsync(pair);
            }
        }

        protected async override Task OnInitializedAsync()
        {
            // Task.Run moves the synchronous read off the rendering thread. The result replaces
            // the whole dictionary.
            Fonts = await Task.Run(() =>
            {
                return Watermark.Shared.Models.Global.ReadFont();
            });
        }

        /// <summary>
        /// Each tile is calc(50% - 20px) wide plus a 20px right margin, which fits two tiles per
        /// row in the wrapping flex container.
        /// </summary>
        private const string Styles = "<style>\n    .container {\n        display: flex;\n        flex-wrap: wrap;\n        justify-content: flex-start;\n        padding: 10px;\n    }\n\n    .rectangle {\n        position: relative;\n        width: calc(50% - 20px); /* 每个矩形宽度为20%，减去20px的间距 */\n        /* padding-bottom: calc(20% - 20px); /* 确保每个矩形的高度与宽度相等 */\n        margin-right: 20px; /* 设置右侧间距 */\n        margin-bottom: 20px; /* 设置下方间距 */\n    }\n\n        .rectangle .mud-input-control {\n            margin-top: 0px;\n        }\n\n        .rectangle .mud-input-control-input-container {\n            position: absolute;\n            height: 100%;\n            width: 100%;\n        }\n\n        .rectangle img {\n            /* position: absolute; */\n            width: 100%;\n            height: 100%;\n            object-fit: contain; /* 图片填充整个矩形 */\n        }\n</style>\n\n";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Styles);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "container");
            foreach (var font in Fonts)
            {
                // Every tile reuses sequence numbers 3 to 10, as repeated frames of the same loop
                // body.
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "rectangle");
                builder.OpenComponent<MudBlazor.MudImage>(5);
                builder.AddComponentParameter(6, "ObjectFit", MudBlazor.ObjectFit.Fill);
                builder.AddComponentParameter(7, "Src", font.Value);
                // The lambda captures the loop variable font, which is declared fresh on each pass,
                // so each image reports its own pair.
                builder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Click(font)));
                builder.AddComponentParameter(9, "Elevation", 25);
                builder.AddComponentParameter(10, "Class", "rounded-lg");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}

/*
 * Shows either a preview of a stored image or an empty placeholder, depending on whether
 * ImagesBase64 holds a non-empty string under Key. The preview puts that string straight into an
 * img src and adds a delete icon in the top-right corner that calls Delete through Del. Clicking
 * the image or the placeholder raises SelectDefaultImage. The component keeps no state of its own,
 * so the parent must update the dictionary and re-render it before a selection or deletion shows.
 */
using System.Collections.Concurrent;
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Watermark.Shared.Models;

namespace Watermark.Razor.Parts
{
    public class ImageSelect : ComponentBase
    {
        private const string Styles =
            "<style>\n" +
            "    .image-select {\n" +
            "        border-radius: 5px;\n" +
            "        border: 1px dashed lightgrey;\n" +
            "        display: flex;\n" +
            "        align-items: center;\n" +
            "        justify-content: center;\n" +
            "        margin: 2px auto\n" +
            "    }\n" +
            "\n" +
            "    image-select:hover\n" +
            "    img:hover {\n" +
            "        cursor:pointer;\n" +
            "    }\n" +
            "</style>\n\n";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Styles);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "height:100%;width:100%;display:flex;flex-direction:column;justify-content:center;");
            string src;
            // TryGetValue throws ArgumentNullException on a null key, so Key must be set. A
            // missing entry and an empty string both fall through to the placeholder.
            if (ImagesBase64.TryGetValue(Key, out src) && !string.IsNullOrEmpty(src))
            {
                builder.OpenComponent<MCard>(3);
                builder.AddComponentParameter(4, "style", "display:flex;justify-content:space-between;align-items:center;position:relative");
                builder.AddComponentParameter(5, "class", "pa-1 my-1");
                builder.AddComponentParameter(6, "Flat", true);
                builder.AddComponentParameter(7, "Color", ICONS.Colors.Gray.Light4);
                builder.AddComponentParameter(8, "ChildContent", new RenderFragment(content => RenderPreview(content, src)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(26, "div");
                // With the default Size of 250, the placeholder is 250px square and its icon is
                // 125px. Integer division means a Size of 25 gives a 12px icon.
                builder.AddAttribute(27, "style", $"width:{Size}px;height:{Size}px;");
                builder.AddAttribute(28, "onclick", SelectDefaultImage);
                builder.AddAttribute(29, "class", "image-select");
                builder.OpenComponent<MIcon>(30);
                builder.AddComponentParameter(31, "Size", (StringNumber)$"{Size / 2}px");
                builder.AddComponentParameter(32, "Style", "color:lightgrey");
                builder.AddComponentParameter(33, "ChildContent", new RenderFragment(content => content.AddContent(34, "mdi-image-plus")));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void RenderPreview(RenderTreeBuilder builder, string src)
        {
            // Simple drops the caption and enlarges the delete icon from 15 to 25.
            if (!Simple)
            {
                builder.OpenComponent<Label>(9);
                builder.AddComponentParameter(10, "Name", "图片");
                builder.AddComponentParameter(11, "Small", false);
                builder.CloseComponent();
            }
            builder.OpenElement(12, "div");
            // The wrapper is 5px larger than Size, so 255px for the default 250.
            builder.AddAttribute(13, "style", $"width:{Size + 5}px;height:{Size + 5}px;border-radius:5px;");
            builder.OpenComponent<MIcon>(14);
            builder.AddComponentParameter(15, "Size", (StringNumber)(Simple ? 25 : 15));
            // Created with this component as receiver, so the preview re-renders after Del runs.
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Del));
            builder.AddComponentParameter(17, "Style", "position:absolute;top:0px;right:0px;");
            builder.AddComponentParameter(18, "Color", "error");
            builder.AddComponentParameter(19, "ChildContent", new RenderFragment(content => content.AddContent(20, ICONS.DeleteOutline)));
            builder.CloseComponent();
            builder.AddMarkupContent(21, "\n                ");
            builder.OpenElement(22, "img");
            // In this style the later width:100% and height:100% override the Size-5 values. The
            // image therefore fills the wrapper, and ObjectFit decides how it is scaled or
            // cropped.
            builder.AddAttribute(23, "style", $"object-fit:{ObjectFit};width:{Size - 5}px;height:{Size - 5}px;margin:auto;width:100%;height:100%;");
            builder.AddAttribute(24, "src", src);
            builder.AddAttribute(25, "onclick", SelectDefaultImage);
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter] public bool Simple { get; set; }
        [Parameter] public string Key { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> SelectDefaultImage { get; set; }
        [Parameter] public EventCallback Delete { get; set; }
        private void Del()
        {
            // Clicking delete does nothing when no handler is bound.
            if (Delete.HasDelegate)
            {
                Delete.InvokeAsync();
            }
        }
        /// <summary>
        /// Defaults to an empty dictionary, so without this parameter the placeholder is always
        /// shown.
        /// </summary>
        [Parameter] public ConcurrentDictionary<string, string> ImagesBase64 { get; set; } = new ConcurrentDictionary<string, string>();
        [Parameter] public int Size { get; set; } = 250;
        [Parameter] public string ObjectFit { get; set; } = "cover";
    }
}

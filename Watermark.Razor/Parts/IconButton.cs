/*
 * Wraps a small Masa button around a single icon, forwarding style, color, elevation, text mode
 * and clicks to MButton. Icon becomes the text content of an inner MIcon. The inline style block
 * pins anything with the icon-button class to 28px wide with no minimum width.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Watermark.Razor.Parts
{
    public class IconButton : ComponentBase
    {
        private const string Styles =
            "<style>\n" +
            "    .icon-button {\n" +
            "        width: 28px !important;\n" +
            "        min-width: 0px !important\n" +
            "    }\n" +
            "</style>\n\n";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Styles);
            builder.OpenComponent<MButton>(1);
            builder.AddComponentParameter(2, "Style", Style);
            builder.AddComponentParameter(3, "Small", true);
            builder.AddComponentParameter(4, "Text", Text);
            // The icon-button class is always prepended. A null Class gives icon-button with a
            // trailing space, because concatenating null yields an empty string.
            builder.AddComponentParameter(5, "Class", "icon-button " + Class);
            builder.AddComponentParameter(6, "Elevation", Elevation);
            // OnClick is passed straight through, so the button has no click behavior of its own.
            builder.AddComponentParameter(7, "OnClick", OnClick);
            builder.AddComponentParameter(8, "Color", Color);
            builder.AddComponentParameter(9, "ChildContent", new RenderFragment(RenderIcon));
            builder.CloseComponent();
        }

        private void RenderIcon(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MIcon>(10);
            builder.AddComponentParameter(11, "Color", IconColor);
            // Icon is the MIcon's text content, which is how an icon name such as an mdi
            // identifier is chosen.
            builder.AddComponentParameter(12, "ChildContent", new RenderFragment(content => content.AddContent(13, Icon)));
            builder.CloseComponent();
        }

        [Parameter] public bool Text { get; set; }
        [Parameter] public string Color { get; set; }
        [Parameter] public string IconColor { get; set; }
        [Parameter] public string Style { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter] public string Icon { get; set; }
        [Parameter] public StringNumber Elevation { get; set; } = 0;
    }
}

/*
 * Wraps the child content in a full-height div with the swiper-slide class, making each instance
 * one slide element whose content is supplied by the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Runtime.CompilerServices;

namespace Watermark.Razor.BlazorPages;

public class SwiperTabItem : ComponentBase
{

    [Parameter]
    public RenderFragment ChildContent
    {
        get; set;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "swiper-slide");
        builder.AddAttribute(2, "style", "height:100%");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

}

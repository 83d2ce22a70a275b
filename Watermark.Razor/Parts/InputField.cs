/*
 * Lays out a Label and a solo, dense Masa text field in one row, with the field capped at 180px
 * wide. The component holds no value itself. Value flows down to the field and edits flow back
 * through ValueChanged, so the pair supports two-way binding from a parent.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Watermark.Razor.Parts
{
    public class InputField : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex; justify-content:space-between");
            builder.OpenComponent<Label>(2);
            builder.AddComponentParameter(3, "Name", Name);
            builder.AddComponentParameter(4, "Small", Small);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\n    ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "ml-2");
            builder.AddAttribute(8, "style", "max-width:180px");
            builder.OpenComponent<MTextField<string>>(9);
            builder.AddComponentParameter(10, "Solo", true);
            builder.AddComponentParameter(11, "Dense", true);
            builder.AddComponentParameter(12, "Value", Value);
            builder.AddComponentParameter(13, "ValueChanged", ValueChanged);
            // Hiding details removes the message area under the field, so the row is only as tall
            // as the input.
            builder.AddComponentParameter(14, "HideDetails", (StringBoolean)true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter] public string Value { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// Defaults to true, the opposite of the false that the other components pass to Label.
        /// </summary>
        [Parameter] public bool Small { get; set; } = true;
    }
}

/*
 * Renders a flat card with a header row and a collapsible body that holds ChildContent.
 * BuildRenderTree emits the style block and the outer card, RenderCard fills that card with the
 * header and an ExpandTransition, and RenderExpandedContent builds the body card inside the
 * transition. Expansion is private state flipped by the arrow toggle. Visibility is not held here:
 * it is only forwarded between the parent and the eye toggle through Visible and VisibleChanged.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Watermark.Razor.Parts
{
    public class ExpandVisiblePanel : ComponentBase
    {
        private const string Styles =
            "<style>\n" +
            "    .expand-style2 {\n" +
            "        margin-top: 0px !important;\n" +
            "        padding-top: 0px !important;\n" +
            "    }\n" +
            "\n" +
            "    .flex-start2 {\n" +
            "        display: flex;\n" +
            "        justify-content: flex-start;\n" +
            "    }\n" +
            "</style>\n\n";

        /// <summary>
        /// The number in each builder call is a sequence number that the renderer compares between
        /// renders, so each call site must keep its own fixed literal. The child methods carry the
        /// count on from 6 and 31.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Styles);
            builder.OpenComponent<MCard>(1);
            builder.AddComponentParameter(2, "Flat", true);
            builder.AddComponentParameter(3, "Color", Color);
            builder.AddComponentParameter(4, "Class", Class);
            builder.AddComponentParameter(5, "ChildContent", new RenderFragment(RenderCard));
            builder.CloseComponent();
        }

        private void RenderCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "display:flex;justify-content:space-between; padding:0px 6px;min-height:40px;align-items:center;");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "style", "display:flex;align-content:flex-start;align-items:center;");
            if (ShowIcon)
            {
                builder.OpenComponent<ToggleButton>(10);
                builder.AddComponentParameter(11, "Elevation", (StringNumber)0);
                builder.AddComponentParameter(12, "On", "mdi-eye-outline");
                builder.AddComponentParameter(13, "Off", "mdi-eye-off-outline");
                // The eye toggle reports clicks through VisibleChanged. It only shows the new
                // state once the parent passes an updated Visible back down.
                builder.AddComponentParameter(14, "Open", Visible);
                builder.AddComponentParameter(15, "OpenChanged", VisibleChanged);
                builder.AddComponentParameter(16, "Class", "mr-1");
                builder.CloseComponent();
            }
            builder.OpenComponent<Label>(17);
            builder.AddComponentParameter(18, "Name", Desc);
            builder.AddComponentParameter(19, "Small", false);
            builder.AddComponentParameter(20, "Bold", Bold);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n        ");
            builder.OpenComponent<ToggleButton>(22);
            builder.AddComponentParameter(23, "On", "mdi-arrow-down-drop-circle-outline");
            builder.AddComponentParameter(24, "Off", "mdi-arrow-up-drop-circle-outline");
            builder.AddComponentParameter(25, "OffColor", "primary");
            builder.AddComponentParameter(26, "Open", Expanded);
            // The callback is created with this component as receiver, so after Expanded is set
            // the panel re-renders and the divider and body card pick up the new value.
            builder.AddComponentParameter(27, "OpenChanged", EventCallback.Factory.Create<bool>(this, (v) => Expanded = v));
            builder.CloseComponent();
            builder.CloseElement();
            // The divider appears only while the panel is expanded and only when there is content
            // to separate from the header.
            if (Expanded && ChildContent != null)
            {
                builder.OpenComponent<MDivider>(28);
                builder.CloseComponent();
            }
            builder.OpenComponent<ExpandTransition>(29);
            builder.AddComponentParameter(30, "ChildContent", new RenderFragment(RenderExpandedContent));
            builder.CloseComponent();
        }

        private void RenderExpandedContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MCard>(31);
            builder.AddComponentParameter(32, "Show", Expanded);
            builder.AddComponentParameter(33, "Style", "width:100%;height:auto");
            // FlexStart adds the flex-start2 class from Styles. When it is false, the class is
            // just mx-auto with a trailing space.
            builder.AddComponentParameter(34, "class", "mx-auto " + (FlexStart ? "flex-start2" : ""));
            builder.AddComponentParameter(35, "Elevation", (StringNumber)0);
            builder.AddComponentParameter(36, "Flat", true);
            builder.AddComponentParameter(37, "Color", Color);
            // A null ChildContent adds nothing here, so the body card renders empty.
            builder.AddComponentParameter(38, "ChildContent", new RenderFragment(content => content.AddContent(39, ChildContent)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Starts false, so every new panel instance opens collapsed. Parents have no parameter to
        /// set it.
        /// </summary>
        bool Expanded { get; set; }

        [Parameter] public string Class { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter] public string Desc { get; set; }
        [Parameter] public bool Bold { get; set; }
        [Parameter] public bool FlexStart { get; set; }
        [Parameter] public bool Visible { get; set; }
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        [Parameter] public bool ShowIcon { get; set; } = true;
        /// <summary>
        /// The header card and the body card both use this color, so they read as one surface.
        /// </summary>
        [Parameter] public string Color { get; set; } = "#F5F5F5";
    }
}

/*
 * Renders a collapsible panel: a card whose header row holds a label and an optional switch,
 * followed by a body that shows and hides through an expand transition. The panel does not keep
 * its own open state. Switch changes go out through ExpandedChanged, and the parent must feed the
 * new value back into Expanded for the body to open or close.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Watermark.Razor.Parts;
public class ExpandPanel : ComponentBase
{
    /// <summary>
    /// Emitted as raw markup ahead of the card on every render. The expand-style rules strip the
    /// switch's margins and message area, and flex-start is the optional layout class for the body
    /// card.
    /// </summary>
    private const string Styles = "<style>\n    .expand-style {\n        margin-top: 0px !important;\n        padding-top: 0px !important;\n    }\n\n        .expand-style .m-input__slot {\n            margin-bottom: 0;\n        }\n\n        .expand-style .m-input__control .m-input__slot .m-input--selection-controls__wrapper {\n            margin-inline-end: 0px !important;\n        }\n\n        .expand-style .m-messages {\n            min-height:0px;\n            height:0px;\n        }\n\n        .flex-start {\n            display:flex;\n            justify-content:flex-start;\n        }\n</style>\n\n";

    [Parameter] public bool Bold { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public bool Expanded { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Desc { get; set; }
    [Parameter] public EventCallback<bool> ExpandedChanged { get; set; }
    [Parameter] public bool FlexStart { get; set; }
    [Parameter] public bool Rounded { get; set; } = true;
    [Parameter] public bool ShowSwitch { get; set; } = true;
    /// <summary>
    /// Used for both the outer card and the inner body card, so the two share one background.
    /// </summary>
    [Parameter] public string? Color { get; set; } = "#F5F5F5";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, Styles);
        builder.OpenComponent<MCard>(1);
        builder.AddComponentParameter(2, "Flat", true);
        builder.AddComponentParameter(3, "Color", Color);
        builder.AddComponentParameter(4, "Class", Class);
        builder.AddComponentParameter(5, "Rounded", (StringBoolean)Rounded);
        // The card's content is produced by RenderCardContent, passed as a delegate rather than
        // built inline.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderCardContent);
        builder.CloseComponent();
    }

    private void RenderCardContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "style", "display:flex;justify-content:space-between; padding:0px 6px;min-height:40px");
        builder.OpenComponent<Label>(9);
        builder.AddComponentParameter(10, "Name", Desc);
        builder.AddComponentParameter(11, "Small", false);
        builder.AddComponentParameter(12, "Bold", Bold);
        builder.CloseComponent();
        // With the switch hidden, nothing inside this component can change Expanded; only the
        // parent can.
        if (ShowSwitch)
        {
            builder.OpenComponent<MSwitch<bool>>(13);
            builder.AddComponentParameter(14, "Value", Expanded);
            builder.AddComponentParameter(15, "Color", "#1976d2");
            builder.AddComponentParameter(16, "Inset", true);
            builder.AddComponentParameter(17, "Flat", true);
            builder.AddComponentParameter(18, "Class", "expand-style");
            // The new value is forwarded unchanged to the parent's callback. Expanded is not
            // assigned here, so this component's state only changes once the parent rebinds it.
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, ExpandedChanged));
            builder.CloseComponent();
        }
        builder.CloseElement();
        // The divider appears only when the panel is open and has content, so a collapsed or empty
        // panel shows no separator.
        if (Expanded && ChildContent != null)
        {
            builder.OpenComponent<MDivider>(20);
            builder.CloseComponent();
        }
        builder.OpenComponent<ExpandTransition>(21);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)RenderTransitionContent);
        builder.CloseComponent();
    }

    private void RenderTransitionContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "style", "width:100%;height:auto;");
        builder.OpenComponent<MCard>(25);
        // Binding Show to Expanded is what the surrounding ExpandTransition animates when the
        // value flips.
        builder.AddComponentParameter(26, "Show", Expanded);
        // When FlexStart is false the class becomes "mx-auto py-0 " with a trailing space and no
        // layout class.
        builder.AddComponentParameter(27, "class", "mx-auto py-0 " + (FlexStart ? "flex-start" : ""));
        builder.AddComponentParameter(28, "Elevation", (StringNumber)0);
        builder.AddComponentParameter(29, "Flat", true);
        builder.AddComponentParameter(30, "Color", Color);
        builder.AddAttribute(31, "ChildContent", (RenderFragment)(inner => inner.AddContent(32, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();
    }
}

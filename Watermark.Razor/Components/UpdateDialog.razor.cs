/*
 * Renders an update prompt as a borderless MudBlazor paper. It shows a title, the version, a
 * caption, the release notes, an optional progress bar and two full-width buttons. The parent
 * supplies the text and progress through parameters and moves the bar by re-rendering the dialog
 * with a new value. Each button click goes through a private method that forwards to the parent's
 * EventCallback, so the parent decides what updating or dismissing does.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
namespace Watermark.Razor.Components;

public class UpdateDialog : ComponentBase
{
    [Parameter] public string UpdateVersion { get; set; }
    [Parameter] public string UpdateMessage { get; set; }
    /// <summary>
    /// Zero or any negative value hides the progress bar, and only values above zero render it. For
    /// example, 45 shows a bar with Value 45.0.
    /// </summary>
    [Parameter] public int DownLoadProgress { get; set; } = 0;
    [Parameter] public EventCallback UpdateEvt { get; set; }
    [Parameter] public EventCallback CloseEvt { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer can diff frames between renders, and
        // they must stay unique and in source order when elements are added or moved.
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 0);
        builder.AddComponentParameter(2, "Class", "pa-2");
        builder.AddComponentParameter(3, "Width", "80%");
        builder.AddComponentParameter(4, "Style", "min-width:250px;");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
        {
            // The stack holds only the title text and is closed before the version, caption and
            // message, so those render as siblings of the stack inside the paper.
            paper.OpenComponent<MudStack>(6);
            paper.AddComponentParameter(7, "Style", "text-align:center;");
            paper.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(9);
                stack.AddComponentParameter(10, "Typo", Typo.subtitle1);
                stack.AddComponentParameter(11, "Color", Color.Secondary);
                stack.AddAttribute(12, "ChildContent", (RenderFragment)(title =>
                {
                    title.AddMarkupContent(13, " 升级提醒");
                }));
                stack.CloseComponent();
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(14, "\n\t\t<br>\n\t\t");

            paper.OpenComponent<MudText>(15);
            paper.AddComponentParameter(16, "Typo", Typo.subtitle2);
            paper.AddComponentParameter(17, "Color", Color.Default);
            paper.AddAttribute(18, "ChildContent", (RenderFragment)(version =>
            {
                version.AddMarkupContent(19, "\n\t\t\t版本:");
                // AddContent emits the version as encoded text, so any markup in it is shown
                // rather than interpreted.
                version.AddContent(20, UpdateVersion);
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(21, "\n\t\t<br>\n\n\t\t");

            paper.OpenComponent<MudText>(22);
            paper.AddComponentParameter(23, "Typo", Typo.subtitle2);
            paper.AddComponentParameter(24, "Color", Color.Default);
            paper.AddAttribute(25, "ChildContent", (RenderFragment)(caption =>
            {
                caption.AddMarkupContent(26, "\n\t\t\t更新内容\n\t\t");
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(27, "\n\t\t");

            paper.OpenComponent<MudText>(28);
            paper.AddComponentParameter(29, "Typo", Typo.subtitle2);
            paper.AddComponentParameter(30, "Color", Color.Default);
            paper.AddAttribute(31, "ChildContent", (RenderFragment)(message =>
            {
                // Like the version, the release notes go in as encoded text, so HTML tags inside
                // UpdateMessage appear literally instead of formatting it.
                message.AddContent(32, UpdateMessage);
            }));
            paper.CloseComponent();

            if (DownLoadProgress > 0)
            {
                paper.OpenComponent<MudProgressLinear>(33);
                paper.AddComponentParameter(34, "Color", Color.Primary);
                // The cast matters because the component's Value parameter is a double, and a
                // boxed int would not be assignable when the parameter is set.
                paper.AddComponentParameter(35, "Value", (double)DownLoadProgress);
                paper.AddComponentParameter(36, "style", "width:auto");
                paper.AddComponentParameter(37, "class", "mt-2");
                paper.CloseComponent();
            }

            paper.OpenComponent<MudButton>(38);
            paper.AddComponentParameter(39, "Color", Color.Secondary);
            paper.AddComponentParameter(40, "Variant", Variant.Filled);
            paper.AddComponentParameter(41, "DisableElevation", true);
            paper.AddComponentParameter(42, "FullWidth", true);
            // Creating the callback with this as receiver makes the dialog re-render after Update
            // completes, in addition to whatever the parent does in UpdateEvt.
            paper.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Update));
            paper.AddComponentParameter(44, "Size", Size.Small);
            paper.AddComponentParameter(45, "Class", "mt-2");
            paper.AddAttribute(46, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(47, "更新");
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(48, "\n\t\t");

            paper.OpenComponent<MudButton>(49);
            paper.AddComponentParameter(50, "Color", Color.Default);
            paper.AddComponentParameter(51, "Variant", Variant.Filled);
            paper.AddComponentParameter(52, "DisableElevation", true);
            paper.AddComponentParameter(53, "FullWidth", true);
            // The dismiss button mirrors the update button, and only its colour, handler and label
            // differ.
            paper.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            paper.AddComponentParameter(55, "Size", Size.Small);
            paper.AddComponentParameter(56, "Class", "mt-2");
            paper.AddAttribute(57, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(58, "以后再说");
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Without a bound UpdateEvt the button does nothing; the returned task is awaited, so the
    /// parent's errors reach the caller.
    /// </summary>
    private async Task Update()
    {
        if (UpdateEvt.HasDelegate)
        {
            await UpdateEvt.InvokeAsync();
        }
    }

    /// <summary>
    /// Same rule as Update: no bound CloseEvt means the click is ignored.
    /// </summary>
    async Task Close()
    {
        if (CloseEvt.HasDelegate)
        {
            await CloseEvt.InvokeAsync();
        }
    }
}

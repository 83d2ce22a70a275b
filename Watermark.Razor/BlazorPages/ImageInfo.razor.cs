/*
 * Displays a read-only list of metadata fields inside a MudBlazor dialog, with one text field per
 * entry of Exifs, sorted by key. The dialog instance arrives as a cascading parameter, and the
 * single close button cancels the dialog through it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Watermark.Razor.BlazorPages
{
    public class ExifInfo : ComponentBase
    {
        // 添加字典参数
        [Parameter]
        public Dictionary<string, string> Exifs { get; set; }

        /// <summary>
        /// Supplied when this component is shown through MudBlazor's dialog service. Cancel depends
        /// on it.
        /// </summary>
        [CascadingParameter]
        private MudBlazor.MudDialogInstance MudDialog { get; set; }

        private MudBlazor.DialogOptions DialogOptions { get; set; }

        /// <summary>
        /// Closes the dialog with a cancelled result, so no data is returned to the caller.
        /// </summary>
        private void Cancel() => MudDialog.Cancel();

        private List<string> headings;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            // The options are passed through unchanged to the MudDialog.
            builder.AddComponentParameter(1, "Options", DialogOptions);
            builder.AddComponentParameter(2, "Style", "width:100%; height:100%");
            builder.AddAttribute(3, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudBlazor.MudPaper>(4);
                // Gives the list a height tied to the viewport, and the list scrolls vertically
                // inside it.
                content.AddComponentParameter(5, "Style", "height:calc(100vh - 135px);overflow-y:auto;");
                content.AddComponentParameter(6, "Elevation", 0);
                content.AddAttribute(7, "ChildContent", (RenderFragment)(fields =>
                {
                    // Sorting by key gives alphabetical order regardless of the dictionary's
                    // order. Exifs must be set, because a null dictionary throws here.
                    foreach (var exif in Exifs.OrderBy(x => x.Key))
                    {
                        fields.OpenComponent<MudBlazor.MudTextField<string>>(8);
                        fields.AddComponentParameter(9, "Value", exif.Value);
                        fields.AddComponentParameter(10, "Label", exif.Key);
                        // Read-only dense fields show each key as the label and its value as the
                        // text.
                        fields.AddComponentParameter(11, "ReadOnly", true);
                        fields.AddComponentParameter(12, "Variant", MudBlazor.Variant.Text);
                        fields.AddComponentParameter(13, "Margin", MudBlazor.Margin.Dense);
                        fields.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(14, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudBlazor.MudButton>(15);
                // Bound with this component as receiver, so the component re-renders after the
                // click is handled.
                actions.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(18, "关闭");
                }));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}

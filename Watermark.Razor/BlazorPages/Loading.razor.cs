/*
 * Shows a modal loading dialog with an indeterminate progress spinner above two lines of text,
 * built directly through a RenderTreeBuilder. The dialog's visibility follows the popup base's
 * Visible state. Whenever the dialog reports a value change, the handler closes the popup through
 * ClosePopupAsync.
 */
using System.Threading.Tasks;
using Masa.Blazor;
using Masa.Blazor.Popup.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Watermark.Razor.BlazorPages
{
    public class Loading:PopupComponentBase{
        /// <summary>
        /// Read at indexes 0 and 1 while the dialog content renders, so it needs at least two
        /// entries; a shorter array throws IndexOutOfRangeException at render time.
        /// </summary>
        [Parameter,EditorRequired]
        public string[] Messages { get; set; }
        /// <summary>
        /// Ignores val: any value change the dialog reports closes the whole popup rather than only
        /// toggling the dialog.
        /// </summary>
        async Task ValueChanged(bool val)
        {
            await ClosePopupAsync();
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MDialog>(0);
            // Binds the dialog's visibility to the popup state. With the ValueChanged callback on
            // the next line it forms a two-way binding, and its write side closes the popup.
            __builder.AddComponentParameter(1, "Value", (bool)Visible);
            __builder.AddComponentParameter(2, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, ValueChanged));
            __builder.AddComponentParameter(3, "MaxWidth", (StringNumber)360);
            // Each nested RenderFragment lambda gets its own builder. The integer passed to every
            // call is a sequence number that must stay fixed for its position so the renderer can
            // diff consistently.
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.OpenElement(5, "div");
                __builder2.AddAttribute(6, "Width", "200px");
                __builder2.AddAttribute(7, "Height", "200px");
                __builder2.AddAttribute(8, "Elevation", "0");
                __builder2.AddAttribute(9, "Style", "justify-content:center;display:flex;align-items:center;");
                __builder2.OpenComponent<MudStack>(10);
                __builder2.AddComponentParameter(11, "Style", "text-align:center;");
                __builder2.AddAttribute(12, "ChildContent", (RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<MudProgressCircular>(13);
                    __builder3.AddComponentParameter(14, "Color", MudBlazor.Color.Primary);
                    __builder3.AddComponentParameter(15, "Indeterminate", true);
                    __builder3.AddComponentParameter(16, "Style", "margin: auto;");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(17, "\n            ");
                    __builder3.OpenComponent<MudText>(18);
                    __builder3.AddComponentParameter(19, "Typo", MudBlazor.Typo.subtitle1);
                    __builder3.AddComponentParameter(20, "Color", MudBlazor.Color.Default);
                    __builder3.AddComponentParameter(21, "Class", "mt-2");
                    __builder3.AddAttribute(22, "ChildContent", (RenderFragment)((__builder4) => {
                        // The two messages render as text with a line break between them.
                        __builder4.AddContent(23, Messages[0]);
                        __builder4.AddMarkupContent(24, "\n                <br>\n                ");
                        __builder4.AddContent(25, Messages[1]);
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
    }
}

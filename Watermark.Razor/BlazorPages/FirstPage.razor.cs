/*
 * Renders a first-run consent screen: a logo, a notice that photos are processed on the device,
 * two permission rows for reading and writing local files, links to the user and privacy
 * agreements, and a decline and an accept button. The two buttons go through Close and Agree,
 * which pass the user's choice to the parent through OnClosed: false for declining and true for
 * agreeing. The component keeps no state of its own, so what happens after the choice is up to the
 * parent.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Watermark.Razor.BlazorPages
{
    public class FirstPage : ComponentBase
    {
        /// <summary>
        /// Set by the parent. It receives false for the decline button and true for the accept
        /// button. If it is left unbound, both buttons do nothing.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnClosed { get; set; }

        /// <summary>
        /// Handler of the left button, whose label declines and offers browsing only. It reports
        /// false.
        /// </summary>
        void Close()
        {
            if (OnClosed.HasDelegate)
            {
                OnClosed.InvokeAsync(false);
            }
        }
        /// <summary>
        /// Handler of the primary accept button. It reports true.
        /// </summary>
        void Agree()
        {
            if (OnClosed.HasDelegate)
            {
                OnClosed.InvokeAsync(true);
            }
        }

        /// <summary>
        /// Builds the page in one pass. Each frame carries a fixed sequence number so Blazor's diff
        /// can match frames between renders. The child-content lambdas use their own builders but
        /// continue the same numbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Root column that fills the available space. Everything below is nested in it and is
            // closed by the final CloseElement.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "display:flex;flex:1;align-items:center;flex-direction:column;padding: 80px 32px 12px 32px;");
            builder.OpenComponent<Watermark.Razor.Parts.LogoIcon>(2);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n    ");
            // The intro is added as raw markup, so the leading &nbsp; entities indent the first
            // line instead of being escaped.
            builder.AddMarkupContent(4, "<div style=\"width:100%;\" class=\"mt-8\">\n        &nbsp;&nbsp;&nbsp;&nbsp; 欢迎使用本软件，您可使用本应用处理您的照片，处理过程在您的设备端完成，照片数据不会上传至服务器。在使用本应用的过程中，我们将联网并向您申请以下权限：\n    </div>\n    ");

            // The permission list uses flex:1 to take the remaining height, which pushes the
            // agreement block toward the bottom.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "width:100%;display:flex;align-items:flex-start;flex-direction:column;flex:1;");
            builder.AddAttribute(7, "class", "mt-8");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "style", "display:flex;flex-direction:row;align-items:center");
            // The icon is chosen by the text passed as its child content.
            builder.OpenComponent<MIcon>(10);
            builder.AddComponentParameter(11, "Size", (StringNumber)32);
            builder.AddComponentParameter(12, "Class", "mr-2");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(icon =>
            {
                icon.AddContent(14, "mdi-file-image-plus");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\n            读取本机文件\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n        ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "style", "display:flex;flex-direction:row;align-items:center");
            builder.AddAttribute(19, "class", "mt-2");
            builder.OpenComponent<MIcon>(20);
            builder.AddComponentParameter(21, "Size", (StringNumber)32);
            builder.AddComponentParameter(22, "Class", "mr-2");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(icon =>
            {
                icon.AddContent(24, "mdi-folder-arrow-down");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(25, "\n            写入文件到本机\n        ");
            builder.CloseElement();
            // This second close ends the permission list opened with sequence 5.
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n    ");

            // The agreement block contains a divider, a notice linking both agreements, and then
            // the button row.
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "style", "width:100%;font-size:12px");
            builder.AddAttribute(29, "class", "mt-2");
            builder.OpenComponent<MDivider>(30);
            builder.AddComponentParameter(31, "Class", "my-2");
            builder.CloseComponent();
            builder.AddMarkupContent(32, "\n        请您阅读并同意我们的");
            builder.AddMarkupContent(33, "<a href=\"http://app.example/protocol\" style=\"color:dodgerblue\">《用户协议》</a>与\n        ");
            builder.AddMarkupContent(34, "<a href=\"http://app.example/private\" style=\"color:dodgerblue\">《隐私协议》</a>。\n        ");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "style", "display:flex;flex-direction:row;justify-content:space-between;align-items:center;width:100%;");
            builder.AddAttribute(37, "class", "py-2");
            // EventCallback.Factory.Create binds Close with this component as receiver, so the
            // component re-renders after the click is handled.
            builder.OpenComponent<MButton>(38);
            builder.AddComponentParameter(39, "Elevation", (StringNumber)0);
            builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddComponentParameter(41, "Class", "px-2");
            builder.AddComponentParameter(42, "Style", "padding:10px 0");
            builder.AddComponentParameter(43, "Large", true);
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(45, "&nbsp;不同意，仅浏览&nbsp;");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(46, "\n            ");
            // The accept button is coloured primary and is wired to Agree in the same way.
            builder.OpenComponent<MButton>(47);
            builder.AddComponentParameter(48, "Elevation", (StringNumber)0);
            builder.AddComponentParameter(49, "Color", "primary");
            builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Agree));
            builder.AddComponentParameter(51, "Large", true);
            builder.AddAttribute(52, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(53, "同意");
            }));
            builder.CloseComponent();
            // These three closes end the button row, the agreement block and the root column, in
            // that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

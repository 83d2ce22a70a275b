/*
 * Serves the login page at /login, showing a dense, flat, centered app bar above the shared
 * LoginContent component. When that component raises CloseEvent, the page pops itself off the page
 * stack. On mobile devices it also sets the client color during initialization.
 */
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Watermark.Shared.Models;

namespace Watermark.Razor.BlazorPages
{
    [Route("/login")]
    [Layout(typeof(Watermark.Razor.Components.Layout.MainLayout))]
    public class Login : PStackPageBase
    {
        [Inject]
        PageStackNavController NavController { get; set; }
        [Inject]
        IClientInstance ClientInstance { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PStackPageBarInit>(0);
            __builder.AddComponentParameter(1, "Title", "登录");
            __builder.AddComponentParameter(2, "Dense", true);
            __builder.AddComponentParameter(3, "Flat", true);
            __builder.AddComponentParameter(4, "CenterTitle", true);
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\n");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "style", "padding:24px;text-align:center;");
            __builder.OpenComponent<Watermark.Razor.Components.LoginContent>(8);
            // The bool carried by CloseEvent is ignored; any close request pops this page and
            // returns to the previous page in the stack.
            __builder.AddComponentParameter(9, "CloseEvent", EventCallback.Factory.Create<bool>(this, (bool v) => NavController.Pop()));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Only the mobile device type gets the color change; other device types leave the
            // client color as it was.
            if (Global.DeviceType == Shared.Enums.DeviceType.Mobile)
            {
                ClientInstance.SetColor("#F5F5F5");
            }
            base.OnInitialized();
        }
    }
}

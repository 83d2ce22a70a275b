/*
 * Serves the logout page at /logout with the same layout as the login page: an app bar above the
 * shared LogoutContent component, with CloseEvent popping the page from the stack. Unlike login,
 * it sets the client color on every device type.
 */
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Watermark.Shared.Models;

namespace Watermark.Razor.BlazorPages
{
    [Route("/logout")]
    [Layout(typeof(Watermark.Razor.Components.Layout.MainLayout))]
    public class Logout : PStackPageBase
    {
        [Inject]
        PageStackNavController NavController { get; set; }
        [Inject]
        IClientInstance ClientInstance { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PStackPageBarInit>(0);
            __builder.AddComponentParameter(1, "Title", "注销");
            __builder.AddComponentParameter(2, "Dense", true);
            __builder.AddComponentParameter(3, "Flat", true);
            __builder.AddComponentParameter(4, "CenterTitle", true);
            __builder.CloseComponent();
            __builder.AddMarkupContent(5, "\n");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "style", "padding:24px;text-align:center;");
            __builder.OpenComponent<Watermark.Razor.Components.LogoutContent>(8);
            // Whatever bool CloseEvent carries, the handler pops this page off the navigation
            // stack.
            __builder.AddComponentParameter(9, "CloseEvent", EventCallback.Factory.Create<bool>(this, (bool v) => NavController.Pop()));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Runs once when the component initializes, with no device-type check, so every
            // platform gets this color.
            ClientInstance.SetColor("#F5F5F5");
        }
    }
}

/*
 * Renders the page for a route-supplied FuncType as a dense, flat title bar with a centred title,
 * followed by a padded, centred SignUpContent form that receives the same FuncType. When the form
 * raises its close callback, the page pops itself off the page stack. On initialization the page
 * sets the client colour before the first render.
 */
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Watermark.Razor.Components;
using Watermark.Razor.Components.Layout;
using Watermark.Shared.Models;

namespace Watermark.Razor.BlazorPages;

[Layout(typeof(MainLayout))]
[Route("/signup/{FuncType:int}")]
public class SignUp : PStackPageBase
{
    [Parameter]
    public int FuncType
    {
        get; set;
    }

    [Inject]
    private IClientInstance ClientInstance
    {
        get; set;
    }

    [Inject]
    private PageStackNavController NavController
    {
        get; set;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PStackPageBarInit>(0);
        // 0 注册, 1 找回密码, 2 修改密码.
        builder.AddComponentParameter(1, "Title", FuncType == 1 ? "找回密码" : FuncType == 2 ? "修改密码" : "注册");
        builder.AddComponentParameter(2, "Dense", true);
        builder.AddComponentParameter(3, "Flat", true);
        builder.AddComponentParameter(4, "CenterTitle", true);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "style", "padding:24px;text-align:center;");
        builder.OpenComponent<SignUpContent>(8);
        // The bool passed by SignUpContent is ignored, so every close request pops this page,
        // whatever the form reports.
        builder.AddComponentParameter(9, "CloseEvent", EventCallback.Factory.Create<bool>(this, (bool _) =>
        {
            NavController.Pop(null);
        }));
        builder.AddComponentParameter(10, "FuncType", FuncType);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        ClientInstance.SetColor("#F5F5F5");
    }
}

/*
 * Builds a reduced layout that renders the same MudBlazor providers and Masa app shell as
 * MainLayout, without page stack, bottom navigation, loading overlay or privacy dialog. Its
 * container shows fixed markup text instead of the routed Body.
 */
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Watermark.Shared.Models;


namespace Watermark.Razor.Components.Layout
{
    public class MainLayout2: LayoutComponentBase
    {
        /// <summary>
        /// Differs from MainLayout's attribute, so scoped styles for one layout do not match the
        /// other layout's elements.
        /// </summary>
        private const string ScopeAttribute = "b-9xq90te901";

        [Inject]
        private Masa.Blazor.Presets.PageStackNavController NavController { get; set; }
        [Inject]
        private APIHelper api { get; set; }
        [Inject]
        private IClientInstance ClientInstance { get; set; }
        private StringNumber Value;


        public MainLayout2()
        {

        }


        /// <summary>
        /// No initialization work is done, so the first render depends only on GlobalConfig as it
        /// stands at that moment.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
        }

        private bool OpenPrivate = false;
        private bool showPrivate = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudThemeProvider>(0);
            // Dark mode is read from GlobalConfig on each render, as in MainLayout, but this
            // layout never loads the config itself.
            builder.AddComponentParameter(1, "IsDarkMode", GlobalConfig.DARK_MODE);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudDialogProvider>(3);
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\n");
            builder.OpenComponent<MudSnackbarProvider>(5);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\n");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "page");
            builder.AddAttribute(9, ScopeAttribute);
            builder.OpenComponent<MApp>(10);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(app =>
            {
                app.OpenComponent<MMain>(0);
                app.AddAttribute(1, "ChildContent", (RenderFragment)(main =>
                {
                    main.OpenComponent<MErrorHandler>(0);
                    main.AddAttribute(1, "ChildContent", (RenderFragment)(handler =>
                    {
                        handler.OpenComponent<MContainer>(0);
                        // The full viewport height is used because no bottom navigation sits below
                        // the container here.
                        handler.AddComponentParameter(1, "Style", "padding:0px !important;height:calc(100vh - 0px);overflow:hidden");
                        // Fixed markup replaces Body, so routed page content is not rendered while
                        // this layout is active.
                        handler.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
                            container.AddMarkupContent(0, "\n                    11111\n                ")));
                        handler.CloseComponent();
                    }));
                    main.CloseComponent();
                }));
                app.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}

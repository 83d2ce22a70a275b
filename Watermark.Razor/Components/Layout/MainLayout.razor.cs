/*
 * Builds the app's root layout by hand with RenderTreeBuilder: the MudBlazor theme, dialog,
 * snackbar and popover providers, a Masa app shell with a page stack and bottom navigation, a
 * full-screen loading overlay and a full-screen privacy dialog. On startup it subscribes to
 * LoadingService's show and hide events, loads GlobalConfig, decides from AGREE_PRIVATE whether
 * the privacy dialog opens, and then initializes the template market through the injected
 * APIHelper. Loader events write into the shared `loading` object and request a re-render, so the
 * overlay and its message text read that object on the next render. Each bottom-nav button
 * triggers haptic feedback and then replaces the current page-stack route.
 */
using System.Collections.Generic;
using Masa.Blazor;
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Watermark.Razor.BlazorPages;
using Watermark.Shared.Models;


namespace Watermark.Razor.Components.Layout
{
    public class MainLayout: LayoutComponentBase
    {
        /// <summary>
        /// Added as a valueless attribute to the page div, the nav-button spans, the loading box
        /// and its line break, so stylesheet rules scoped to this attribute match those elements.
        /// </summary>
        private const string ScopeAttribute = "b-58r4ge31y1";

        [Inject]
        private LoadingService LoadingService { get; set; }
        [Inject]
        private Masa.Blazor.Presets.PageStackNavController NavController { get; set; }
        [Inject]
        private APIHelper api { get; set; }
        [Inject]
        private IClientInstance ClientInstance { get; set; }
        /// <summary>
        /// Selected bottom-navigation item, bound two-way through ValueChanged; it starts null, so
        /// no item is preselected by this field.
        /// </summary>
        private StringNumber Value;


        public MainLayout()
        {

        }

        /// <summary>
        /// Shared between the loader event handlers, which write it, and RenderLoading and
        /// RenderLoadingMessage, which read it during rendering.
        /// </summary>
        readonly WMainLoading loading = new WMainLoading();
        protected override async Task OnInitializedAsync()
        {
            // Subscribing before the awaits lets show and hide events raised while config and
            // market data load reach this layout.
            LoadingService.OnShow += ShowLoader;
            LoadingService.OnHide += HideLoader;
            await GlobalConfig.InitConfig();
            // InitConfig has to finish first so AGREE_PRIVATE holds its loaded value; the dialog
            // opens only when the user has not agreed.
            showPrivate = !GlobalConfig.AGREE_PRIVATE;
            await Global.InitTemplateMarket(api);
        }
        private bool showPrivate = false;

        /// <summary>
        /// Receives FirstPage's OnClosed value; the dialog closes whatever v is, and a false v
        /// leaves AGREE_PRIVATE false.
        /// </summary>
        void OnSave(bool v)
        {
            showPrivate = false;
            GlobalConfig.AGREE_PRIVATE = v;
        }


        /// <summary>
        /// Each bottom-nav button calls this with its fixed route; the haptic call runs before
        /// navigation.
        /// </summary>
        void RouteTo(string route )
        {
            ClientInstance.Haptic();
            NavController.Replace(route);
        }


        /// <summary>
        /// messages must not be null, because RenderLoadingMessage reads its Length.
        /// </summary>
        private void ShowLoader(int value,string[] messages)
        {
            // 确保UI更新在主线程上进行
            InvokeAsync(() =>
            {
                // Messages replaces any earlier array; the render reads only its first two
                // entries.
                loading.Show = true;
                loading.Value = value;
                loading.Messages = messages;
                StateHasChanged();
            });
        }

        private void HideLoader()
        {
            // 确保UI更新在主线程上进行
            InvokeAsync(() =>
            {
                // Only Show is reset, so Value and Messages keep their old contents until the next
                // ShowLoader overwrites them.
                loading.Show = false;
                StateHasChanged();
            });
        }

        /// <summary>
        /// Renders the providers, then the page shell, then the loading overlay and the privacy
        /// dialog; each Add or Open call keeps a fixed sequence number so the diff can match frames
        /// across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudThemeProvider>(0);
            // Read on every render, so a change to DARK_MODE takes effect the next time this
            // layout re-renders.
            builder.AddComponentParameter(1, "IsDarkMode", GlobalConfig.DARK_MODE);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n");
            builder.OpenComponent<MudDialogProvider>(3);
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\n");
            builder.OpenComponent<MudSnackbarProvider>(5);
            builder.CloseComponent();
            // MudSelect (SavePanel) needs a popover provider in the layout
            builder.OpenComponent<MudPopoverProvider>(26);
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\n");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "page");
            builder.AddAttribute(9, ScopeAttribute);
            builder.OpenComponent<MApp>(10);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderApp);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\n\n\n");

            builder.OpenComponent<MOverlay>(13);
            builder.AddComponentParameter(14, "ZIndex", 99999999);
            builder.AddComponentParameter(15, "Value", loading.Show);
            // Writing the overlay's own changes back into loading.Show keeps the shared state in
            // step if the overlay closes itself.
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => loading.Show = v));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)RenderLoading);
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\n");

            builder.OpenComponent<MDialog>(19);
            builder.AddComponentParameter(20, "Fullscreen", true);
            builder.AddComponentParameter(21, "Transition", "");
            builder.AddComponentParameter(22, "ContentStyle", "display:flex;");
            builder.AddComponentParameter(23, "Value", showPrivate);
            // Two-way binding, so closing the dialog from inside updates showPrivate as well as
            // OnSave does.
            builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => showPrivate = v));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<FirstPage>(0);
                // FirstPage reports its bool result through OnClosed, which routes it to OnSave.
                dialog.AddComponentParameter(1, "OnClosed", EventCallback.Factory.Create<bool>(this, OnSave));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderApp(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MMain>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(main =>
            {
                main.OpenComponent<MErrorHandler>(0);
                main.AddAttribute(1, "ChildContent", (RenderFragment)(handler =>
                {
                    handler.OpenComponent<PPageStack>(0);
                    // "^/$" is anchored and matches only the root path, while the other three
                    // patterns carry no anchors; "/test" has no bottom-nav button here.
                    handler.AddComponentParameter(1, "TabbedPatterns",
                        new List<string> { "^/$", "/market", "/settings", "/test" });
                    handler.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MContainer>(0);
                        // The container takes the viewport height minus 56px and hides its
                        // overflow; MainLayout2, which has no bottom navigation, subtracts 0px
                        // instead.
                        stack.AddComponentParameter(1, "Style", "padding:0px !important;height:calc(100vh - 56px);overflow:hidden");
                        // Body is the routed page, placed inside the page stack so navigation
                        // happens within this container.
                        stack.AddAttribute(2, "ChildContent", (RenderFragment)(container => container.AddContent(0, Body)));
                        stack.CloseComponent();
                    }));
                    handler.CloseComponent();
                }));
                main.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\n        ");

            builder.OpenComponent<MBottomNavigation>(3);
            builder.AddComponentParameter(4, "App", true);
            builder.AddComponentParameter(5, "Grow", true);
            builder.AddComponentParameter(6, "Shift", true);
            builder.AddComponentParameter(7, "Color", "primary");
            builder.AddComponentParameter(8, "Value", Value);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<StringNumber>(this, v => Value = v));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(nav =>
            {
                // The buttons take even sequence numbers and the markup between them odd ones, so
                // sibling frames never share a number.
                RenderNavButton(nav, 0, "/", "我的模板", "mdi-download-box");
                nav.AddMarkupContent(1, "\n            ");
                RenderNavButton(nav, 2, "/market", "模板市场", "mdi-shopping");
                nav.AddMarkupContent(3, "\n            ");
                RenderNavButton(nav, 4, "/settings", "我", ICONS.Account);
            }));
            builder.CloseComponent();
        }

        private void RenderNavButton(RenderTreeBuilder builder, int sequence, string route, string label, string icon)
        {
            // The region gives each button its own sequence space, so the inner numbers 0 to 5 can
            // repeat for all three buttons.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MButton>(0);
            // Each lambda captures its own route argument, so every button navigates to the route
            // it was built with.
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RouteTo(route)));
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "span");
                content.AddAttribute(1, ScopeAttribute);
                content.AddContent(2, label);
                content.CloseElement();
                content.AddMarkupContent(3, "\n                ");
                content.OpenComponent<MIcon>(4);
                content.AddAttribute(5, "ChildContent", (RenderFragment)(iconContent => iconContent.AddContent(0, icon)));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void RenderLoading(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MCard>(0);
            // A fixed 200 by 200 box with no elevation, centred inside the overlay.
            builder.AddComponentParameter(1, "Width", (StringNumber)200);
            builder.AddComponentParameter(2, "Height", (StringNumber)200);
            builder.AddComponentParameter(3, "Elevation", (StringNumber)0);
            builder.AddComponentParameter(4, "Style", "justify-content:center;display:flex;align-items:center;opacity:0.9");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenElement(0, "div");
                card.AddAttribute(1, "style", "text-align:center;display:flex;flex-direction: column;justify-content: center;align-items: center");
                card.AddAttribute(2, ScopeAttribute);
                card.OpenComponent<MProgressCircular>(3);
                // The spinner is indeterminate, so loading.Value is not reflected in it.
                card.AddComponentParameter(4, "indeterminate", true);
                card.AddComponentParameter(5, "Size", (StringNumber)64);
                card.CloseComponent();
                card.AddMarkupContent(6, "\n            ");
                card.OpenComponent<MudText>(7);
                card.AddComponentParameter(8, "Typo", MudBlazor.Typo.subtitle1);
                card.AddComponentParameter(9, "Color", MudBlazor.Color.Default);
                card.AddComponentParameter(10, "Class", "mt-2");
                card.AddAttribute(11, "ChildContent", (RenderFragment)RenderLoadingMessage);
                card.CloseComponent();
                card.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderLoadingMessage(RenderTreeBuilder builder)
        {
            // Traced examples: an empty array gives empty text; ["Saving"] gives "Saving";
            // ["Saving", "1/3"] gives "Saving", a line break, then "1/3"; ["Saving", ""] gives
            // only "Saving", with no break.
            builder.AddContent(0, loading.Messages.Length != 0 ? loading.Messages[0] : "");
            if (loading.Messages.Length >= 2 && !string.IsNullOrEmpty(loading.Messages[1]))
            {
                builder.OpenElement(1, "br");
                builder.AddAttribute(2, ScopeAttribute);
                builder.CloseElement();
                builder.AddContent(3, loading.Messages[1]);
            }
        }
    }
}

/*
 * Renders a template market view as a Blazor component whose markup is built by hand with
 * RenderTreeBuilder: a toolbar with a search box, a scrolling body of titled sections of template
 * cards with a pager, a loading overlay, an image preview dialog and a login dialog. On
 * initialization it clears the local market folder when the stored date is more than 5 days old,
 * then LoadTemplates fetches the visible watermarks, merges them into one de-duplicated list and
 * splits them into sections for subscribed designers and the fixed section names. Card buttons
 * call Share, Download, Subscribe and TakeOffOnShop, and Subscribe reloads every section while
 * PageChanged swaps only the last one. The search text, section list, page state and dialog flags
 * are fields shared between the render helpers and the handlers: a handler changes them and the
 * next render reads them.
 */
using Masa.Blazor;
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components
{
    /// <summary>
    /// Implements IDisposable so that Dispose can drop the template lists and raise OnCloseEvt when
    /// the framework removes the component.
    /// </summary>
    public class TemplatesMarket : ComponentBase, IDisposable
    {
        [Inject]
        IPopupService PopupService { get; set; }
        /// <summary>
        /// Handles every server call made here: listing templates, subscriptions, downloads,
        /// visibility changes and the page visit record.
        /// </summary>
        [Inject]
        APIHelper api { get; set; } = default!;

        /// <summary>
        /// Shown under the spinner in the loading overlay; nothing in this class assigns it again.
        /// </summary>
        string loadingMessage = "正在加载模板...";

        /// <summary>
        /// Bound two-way to the toolbar text field. Filtering only starts when Enter is pressed
        /// (OnKeyDown), and RenderBody shows search results only while this is non-empty.
        /// </summary>
        string Search = "";

        /// <summary>
        /// Holds the Src of the card whose full-screen button was clicked last, and the preview
        /// dialog displays it.
        /// </summary>
        string FocusImage = "";
        /// <summary>
        /// Each tuple pairs a section title with its templates, and RenderBody draws them in list
        /// order. LoadTemplates rebuilds the list and always adds "最新" last, which PageChanged
        /// relies on when it removes the final entry.
        /// </summary>
        List<Tuple<string, List<Shared.Models.WMZipedTemplate>>> sections = new List<Tuple<string, List<Shared.Models.WMZipedTemplate>>>();

        /// <summary>
        /// One-based page number of the "最新" section, turned into an offset as (start - 1) * 12, so
        /// page 3 skips 24 templates.
        /// </summary>
        int start = 1;
        /// <summary>
        /// Only read by sortCode: "最热门" maps to "countDesc" and any other value maps to "timeDesc".
        /// </summary>
        string sortType = "最热门";

        /// <summary>
        /// Number of pages for the pager, set by LoadTemplates from the count of newest templates
        /// whose designer is not subscribed.
        /// </summary>
        int pageCount;

        /// <summary>
        /// Supplied by the parent. Share awaits it with a watermark ID before it shows the copied
        /// message.
        /// </summary>
        [Parameter]
        public Func<string, Task> ClipboardAction { get; set; } = default!;
        private string sortCode
        {
            get
            {
                return sortType == "最热门" ? "countDesc" : "timeDesc";
            }
        }
        /// <summary>
        /// Raised from Dispose, and only when the parent has attached a handler.
        /// </summary>
        [Parameter]
        public EventCallback OnCloseEvt { get; set; }

        /// <summary>
        /// Stylesheet emitted ahead of the card. Elements with the fullscreen class start at
        /// opacity 0 and become visible when they or their enclosing fullscreen-icon card are
        /// hovered, so the card buttons only appear under the pointer.
        /// </summary>
        private const string PageStyle = "<style>\n    .flex-vertical-center {\n        display: flex;\n        align-items: center;\n    }\n\n\n\n    .fullscreen {\n        opacity: 0;\n        position: absolute;\n    }\n\n        .fullscreen:hover {\n            opacity: 1;\n            z-index: 10;\n        }\n\n    .fullscreen-icon {\n    }\n\n        .fullscreen-icon:hover\n        .fullscreen {\n            opacity: 1;\n            cursor: pointer;\n            z-index: 10;\n        }\n\n    .dfm-card-name {\n        text-overflow: ellipsis;\n        white-space: nowrap;\n        overflow-x: hidden\n    }\n\n    .dfm-card-user-name {\n        position: relative;\n        display: flex;\n        align-items: center;\n        text-overflow: ellipsis;\n        white-space: nowrap;\n        overflow-x: hidden;\n        height: 24px;\n    }\n\n    .dfm-card-footer {\n        position: relative;\n        height: 30px;\n        display: flex;\n        align-items: center;\n    }\n</style>\n";

        /// <summary>
        /// Sequence numbers are fixed literals, and each helper uses its own block of them (toolbar
        /// 5 to 29, body 31 to 47, overlay 49 to 66, dialogs 68 to 98, cards 99 to 178) so the
        /// diffing can match frames between renders. New frames need numbers that do not collide
        /// with these.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, PageStyle);
            __builder.OpenComponent<MCard>(1);
            __builder.AddComponentParameter(2, "Flat", true);
            __builder.AddComponentParameter(3, "Style", "height:100%");
            // The overlay is absolutely positioned with ZIndex 9999, so while loading is true it
            // covers the toolbar and body drawn before it.
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
            {
                RenderToolbar(card);
                card.AddMarkupContent(30, "\n    ");
                RenderBody(card);
                card.AddMarkupContent(48, "\n\n\n    ");
                RenderLoadingOverlay(card);
                card.AddMarkupContent(67, "\n    ");
                RenderFocusDialog(card);
                card.AddMarkupContent(91, "\n\n    ");
                RenderLoginDialog(card);
            }));
            __builder.CloseComponent();
        }

        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MToolbar>(5);
            builder.AddComponentParameter(6, "Flat", true);
            builder.AddComponentParameter(7, "Color", "primary");
            builder.AddComponentParameter(8, "Dark", true);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<MToolbarTitle>(10);
                toolbar.AddComponentParameter(11, "Style", "position:absolute");
                toolbar.AddAttribute(12, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(13, "模板市场")));
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(14, "\n        ");
                toolbar.OpenComponent<MSpacer>(15);
                toolbar.CloseComponent();
                toolbar.AddMarkupContent(16, "\n        ");
                toolbar.OpenElement(17, "div");
                toolbar.AddAttribute(18, "style", "width:220px");
                toolbar.AddAttribute(19, "class", "mr-2");
                toolbar.OpenComponent<MTextField<string>>(20);
                toolbar.AddComponentParameter(21, "Color", "secondary");
                toolbar.AddComponentParameter(22, "Label", "搜索");
                toolbar.AddComponentParameter(23, "HideDetails", (StringBoolean)true);
                toolbar.AddComponentParameter(24, "Dense", true);
                toolbar.AddComponentParameter(25, "PrependInnerIcon", ICONS.Search);
                // Enter in this field runs the search. Other keys only update Search through
                // ValueChanged.
                toolbar.AddComponentParameter(26, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                toolbar.AddComponentParameter(27, "Value", Search);
                toolbar.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Search = value));
                toolbar.AddComponentParameter(29, "ValueExpression", (Expression<Func<string>>)(() => Search));
                toolbar.CloseComponent();
                toolbar.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "style", "height:calc(100% - 64px); overflow:auto;scrollbar-width: none;border:10px solid #fff");
            // SearchList stays null until Enter has been pressed once. Clearing the box returns to
            // the section view even though SearchList keeps its last value.
            if (!string.IsNullOrEmpty(Search) && SearchList != null)
            {
                // RenderProductList returns a fragment, and the whole result set goes into a
                // single row of cards without paging.
                builder.AddContent(33, RenderProductList(SearchList.ToList()));
            }
            else
            {
                // Each section draws a full-width title column followed by its card row. A section
                // with an empty list still shows its title.
                foreach (var sub in sections)
                {
                    builder.OpenComponent<MCol>(34);
                    builder.AddComponentParameter(35, "Cols", (StringNumber)12);
                    builder.AddAttribute(36, "ChildContent", (RenderFragment)(col =>
                    {
                        col.OpenElement(37, "div");
                        col.AddAttribute(38, "style", "font-size:1.5rem");
                        col.OpenElement(39, "b");
                        col.AddContent(40, sub.Item1);
                        col.CloseElement();
                        col.CloseElement();
                    }));
                    builder.CloseComponent();
                    builder.AddContent(41, RenderProductList(sub.Item2));
                }

                // The pager only appears in the section view. Picking a page calls PageChanged,
                // which changes start and replaces the "最新" slice.
                builder.OpenComponent<MPagination>(42);
                builder.AddComponentParameter(43, "Value", start);
                builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<int>(this, PageChanged));
                builder.AddComponentParameter(45, "Length", pageCount);
                builder.AddComponentParameter(46, "TotalVisible", (StringNumber)7);
                builder.AddComponentParameter(47, "Class", "mt-2");
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private void RenderLoadingOverlay(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MOverlay>(49);
            builder.AddComponentParameter(50, "Dark", false);
            builder.AddComponentParameter(51, "Absolute", true);
            builder.AddComponentParameter(52, "ZIndex", 9999);
            builder.AddComponentParameter(53, "Color", "#e6e6e6");
            builder.AddComponentParameter(54, "Opacity", (StringNumber)1);
            // Bound to loading, which OnInitializedAsync turns on before fetching and off in its
            // finally block.
            builder.AddComponentParameter(55, "Value", loading);
            builder.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => loading = value));
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenElement(58, "div");
                overlay.AddAttribute(59, "Style", "display:flex;flex-direction:column;height:160px;width:160px;align-items:center;justify-content:center");
                overlay.OpenComponent<MProgressCircular>(60);
                overlay.AddComponentParameter(61, "Indeterminate", true);
                overlay.AddComponentParameter(62, "Color", "primary");
                overlay.AddComponentParameter(63, "Class", "my-1");
                overlay.CloseComponent();
                overlay.AddMarkupContent(64, "\n            ");
                overlay.OpenComponent<Parts.Label>(65);
                overlay.AddComponentParameter(66, "Name", loadingMessage);
                overlay.CloseComponent();
                overlay.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void RenderFocusDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MDialog>(68);
            builder.AddComponentParameter(69, "ContentStyle", "height:80%;max-width:60%;overflow:hidden;");
            // Opened by a card's full-screen button. The exit button and the dialog's own
            // ValueChanged both set the flag back to false.
            builder.AddComponentParameter(70, "Value", FocusImageShow);
            builder.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => FocusImageShow = value));
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MCard>(73);
                dialog.AddComponentParameter(74, "Style", "position:relative; background:#E5E5E5;margin:auto;padding:30px");
                dialog.AddComponentParameter(75, "Elevation", (StringNumber)25);
                dialog.AddComponentParameter(76, "Width", (StringNumber)"100%");
                dialog.AddComponentParameter(77, "Height", (StringNumber)"100%");
                dialog.AddAttribute(78, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<Parts.IconButton>(79);
                    card.AddComponentParameter(80, "Icon", ICONS.FullScreenExit);
                    card.AddComponentParameter(81, "Color", "#747474");
                    card.AddComponentParameter(82, "Text", true);
                    card.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { FocusImageShow = false; }));
                    card.AddComponentParameter(84, "Style", "position:absolute;right:0px;top:0px;");
                    card.CloseComponent();
                    card.AddMarkupContent(85, "\n            ");
                    card.OpenComponent<MImage>(86);
                    card.AddComponentParameter(87, "Contain", true);
                    card.AddComponentParameter(88, "Src", FocusImage);
                    card.AddComponentParameter(89, "Style", "height: 100%; width:100%; ");
                    card.AddComponentParameter(90, "Class", "rounded-lg");
                    card.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderLoginDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MDialog>(92);
            builder.AddComponentParameter(93, "ContentStyle", "width:350px;padding:10px;");
            // Opened by Download when a non-web device has no logged-in user; LoginContent closes
            // it through CloseEvent.
            builder.AddComponentParameter(94, "Value", showLogin);
            builder.AddComponentParameter(95, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => showLogin = value));
            builder.AddAttribute(96, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<LoginContent>(97);
                dialog.AddComponentParameter(98, "CloseEvent", EventCallback.Factory.Create<bool>(this, () => { showLogin = false; }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the overlay and asks for a render before the awaits below, so the spinner stays up
        /// while files are checked and templates are fetched. Any exception in the block is shown
        /// as an error message, and the finally block always hides the overlay again.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                loading = true;
                StateHasChanged();
                //模板保存期限5天，过期强制清除
                var date =  Global.ReadDate();
                // The stored date acts as the folder's age. A date 6 days old gives TotalDays of
                // 6, which is over 5, so the folder is cleared; at exactly 5.0 days it is kept.
                if ((DateTime.Now - date).TotalDays > 5)
                {
                    if (System.IO.Directory.Exists(Global.AppPath.MarketFolder))
                    {
                        // The recursive delete removes the folder together with all of its files.
                        System.IO.Directory.Delete(Global.AppPath.MarketFolder, true);
                    }
                    // Resets the stored date after clearing, and also when the folder was already
                    // missing, so the next clear comes 5 days later.
                    Global.WriteDate();
                }

                await LoadTemplates();
                // Runs only after the templates loaded, so if LoadTemplates throws, no visit is
                // recorded.
                await api.PageVisitRecord(ProgramPage.Market, Global.DeviceType);
            }
            catch (Exception ex)
            {
                Common.ShowMsg(PopupService, ex.Message, AlertTypes.Error);
            }
            finally
            {
                loading = false;
                StateHasChanged();
            }
        }

        private async Task LoadTemplates()
        {
            // Fetches page 1 with a size of 999, sorted by "countDesc", and keeps only visible
            // templates. The section picks below depend on this server order.
            var release = (await api.GetWatermarks("", 1, 999, "countDesc")).Where(x => x.Visible);

            var recommendWatermarks = release.Where(x => x.Recommend);

            // The first 36 non-recommended Simple templates in server order, which is sorted by
            // count.
            var hottest = release.Where(x => !x.Recommend && x.CanvasType == CanvasType.Simple).Take(36).ToList();

            // Every non-recommended Simple template, newest first, with no cap. It feeds the paged
            // "最新" section and the page count.
            newest = release.OrderByDescending(x => x.DateTimeCreated).Where(x => !x.Recommend && x.CanvasType == CanvasType.Simple).ToList();

            // Every Split template, recommended ones included.
            var splits = release.Where(x => x.CanvasType == CanvasType.Split).ToList();
            // UnionBy keeps the first template seen for each WatermarkId, taking recommended, then
            // hottest, newest and splits in turn. Each template therefore appears once, and this
            // list is the pool that search and designer sections use.
            ZipedTemplates = recommendWatermarks.UnionBy(hottest, x => x.WatermarkId).UnionBy(newest, x => x.WatermarkId)
                .UnionBy(splits, x => x.WatermarkId).ToList();

            // User IDs of the designers the current user follows. The list is empty when nobody is
            // logged in or the request fails.
            subUser = await LoadSubscribedUserList();
            // Ceiling division into pages of 12. For example, 25 templates gives (25 + 11) / 12 =
            // 3 pages, and 24 gives exactly 2. Like the "最新" section, it leaves out the templates
            // of subscribed designers.
            pageCount = (newest.Count(x => !subUser.Contains(x.UserId)) + 11) / 12;
            // A fresh list, so sections from an earlier load, such as before a Subscribe reload,
            // are dropped.
            sections = new List<Tuple<string, List<Shared.Models.WMZipedTemplate>>>();
            // One section per subscribed designer, in the order the server returned, titled with
            // the display name on that designer's first template. Designers with no visible
            // templates get no section.
            foreach (var su in subUser)
            {
                var subModels = ZipedTemplates.Where(x => x.UserId == su).ToList();
                if (subModels.Count > 0)
                {
                    var sub = Tuple.Create(subModels[0].UserDisplayName, subModels);
                    sections.Add(sub);
                }
            }

            // "推荐" and "拼图" keep templates of subscribed designers, while "热门" and "最新" leave them
            // out. A recommended template by a followed designer therefore shows in both its
            // designer section and "推荐".
            sections.Add(Tuple.Create("推荐", ZipedTemplates.Where(x => x.Recommend).ToList()));
            sections.Add(Tuple.Create("热门", hottest.Where(x => !subUser.Contains(x.UserId)).ToList()));
            sections.Add(Tuple.Create("拼图", splits));
            // The slice for the current page: with start 2 this skips 12 templates and takes the
            // next 12.
            sections.Add(Tuple.Create("最新", newest.Where(x => !subUser.Contains(x.UserId)).Skip((start - 1) * 12).Take(12).ToList()));

            // Src is set after the sections are built, which works because the sections hold the
            // same template objects. Cards whose Src is still empty show a spinner.
            ZipedTemplates.ForEach(x =>
            {
                x.Src = Global.GetSrc(x.WatermarkId);
            });

            StateHasChanged();
        }

        /// <summary>
        /// Builds one dense row in which each template takes a column with Cols 2 of the 12-column
        /// grid, so six cards fit per row and a 12-item page fills two rows.
        /// </summary>
        internal RenderFragment RenderProductList(List<Shared.Models.WMZipedTemplate> products)
        {
            return __builder =>
            {
                __builder.OpenComponent<MRow>(99);
                __builder.AddComponentParameter(100, "Dense", true);
                __builder.AddAttribute(101, "ChildContent", (RenderFragment)(row =>
                {
                    // Each iteration gets its own t, so the button handlers on every card act on
                    // that card's template.
                    foreach (var t in products)
                    {
                        row.OpenComponent<MCol>(102);
                        row.AddComponentParameter(103, "Cols", (StringNumber)2);
                        row.AddAttribute(104, "ChildContent", (RenderFragment)(col =>
                        {
                            col.OpenComponent<MCard>(105);
                            col.AddComponentParameter(106, "Class", "pa-2 fullscreen-icon");
                            col.AddComponentParameter(107, "style", "background:#E5E5E5;");
                            col.AddComponentParameter(108, "Elevation", (StringNumber)0);
                            col.AddComponentParameter(109, "Flat", true);
                            col.AddAttribute(110, "ChildContent", (RenderFragment)(card => RenderProductCard(card, t)));
                            col.CloseComponent();
                        }));
                        row.CloseComponent();
                    }
                }));
                __builder.CloseComponent();
            };
        }

        /// <summary>
        /// The full-screen button and the footer of bell, download and share buttons carry the
        /// fullscreen class, so they show only on hover. Below them come the image or a spinner,
        /// the title with tags, and the designer line.
        /// </summary>
        private void RenderProductCard(RenderTreeBuilder card, Shared.Models.WMZipedTemplate t)
        {
            card.OpenComponent<Parts.IconButton>(111);
            card.AddComponentParameter(112, "Text", true);
            card.AddComponentParameter(113, "Icon", ICONS.FullScreen);
            card.AddComponentParameter(114, "Class", "fullscreen");
            // Sets both the image and the flag that opens the preview dialog.
            card.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { FocusImageShow = true; FocusImage = t.Src; }));
            card.AddComponentParameter(116, "Style", "right: 5px;top:5px;");
            card.AddComponentParameter(117, "IconColor", "#747474");
            card.CloseComponent();
            card.AddMarkupContent(118, "\n\n                           ");

            card.OpenElement(119, "div");
            card.AddAttribute(120, "class", "dfm-card-footer fullscreen");
            card.AddAttribute(121, "style", "position:absolute;right:10px;bottom: 10px;");

            card.OpenComponent<Parts.IconButton>(122);
            card.AddComponentParameter(123, "Elevation", (StringNumber)5);
            card.AddComponentParameter(124, "Icon", ICONS.Bell);
            // The bell is grey when the designer is subscribed, and warning-coloured otherwise.
            // This compares user IDs, not names.
            card.AddComponentParameter(125, "IconColor", subUser.Contains(t.UserId) ? "#747474" : "warning");
            // Passes the designer's user ID, and Subscribe returns without doing anything when no
            // one is logged in.
            card.AddComponentParameter(126, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Subscribe(t.UserId); }));
            card.AddComponentParameter(127, "Style", "margin-right:10px");
            card.CloseComponent();
            card.AddMarkupContent(128, "\n\n                               ");

            card.OpenComponent<Parts.IconButton>(129);
            card.AddComponentParameter(130, "Elevation", (StringNumber)5);
            card.AddComponentParameter(131, "Icon", ICONS.Download);
            card.AddComponentParameter(132, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Download(t.WatermarkId, t.UserId); }));
            card.AddComponentParameter(133, "Style", "margin-right:10px");
            card.AddComponentParameter(134, "IconColor", "#747474");
            card.CloseComponent();
            card.AddMarkupContent(135, "\n                               ");

            card.OpenComponent<Parts.IconButton>(136);
            card.AddComponentParameter(137, "Elevation", (StringNumber)5);
            card.AddComponentParameter(138, "Icon", ICONS.Share);
            card.AddComponentParameter(139, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Share(t.WatermarkId); }));
            card.AddComponentParameter(140, "IconColor", "#747474");
            card.CloseComponent();

            // The visibility toggle button is only added when the current user's ID equals one of
            // these two fixed IDs.
            if (Global.CurrentUser != null && (Global.CurrentUser.ID == "0BECCA9A-6F10-4A88-8753-921195D08853" || Global.CurrentUser.ID == "9DEBF7DC-F58C-4667-BACF-A6BFD18352EB"))
            {
                card.OpenComponent<MButton>(141);
                card.AddComponentParameter(142, "Small", true);
                // Coloured "warning" while the template is hidden, and the label switches between
                // "下架" and "上架" to match Visible.
                card.AddComponentParameter(143, "Color", t.Visible ? "" : "warning");
                card.AddComponentParameter(144, "Class", "ml-1");
                card.AddComponentParameter(145, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { TakeOffOnShop(t); }));
                card.AddAttribute(146, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MIcon>(147);
                    button.AddComponentParameter(148, "Left", true);
                    button.AddAttribute(149, "ChildContent", (RenderFragment)(icon => icon.AddContent(150, "mdi-store-off")));
                    button.CloseComponent();
                    button.AddContent(151, t.Visible ? "下架" : "上架");
                }));
                card.CloseComponent();
            }
            card.CloseElement();

            // A spinner holds the place until LoadTemplates has filled in Src.
            if (!string.IsNullOrEmpty(t.Src))
            {
                card.OpenComponent<MImage>(152);
                // Uses 215px when the template has at least one tag and 232px otherwise, so carded
                // tags and images share the card height.
                card.AddComponentParameter(153, "Style", $"width:100%;height:{(t.Tags != null && t.Tags.Any() ? "215px" : "232px")};");
                card.AddComponentParameter(154, "Src", t.Src);
                card.AddComponentParameter(155, "Contain", true);
                card.CloseComponent();
            }
            else
            {
                card.OpenComponent<MProgressCircular>(156);
                card.AddComponentParameter(157, "Color", "secondary");
                card.AddComponentParameter(158, "Indeterminate", true);
                card.AddComponentParameter(159, "Style", "margin-left:calc(50% - 20px)");
                card.CloseComponent();
            }

            card.OpenComponent<Parts.CardTitle>(160);
            card.AddComponentParameter(161, "Template", t);
            card.AddComponentParameter(162, "ShowDesc", false);
            card.AddComponentParameter(163, "Small", true);
            // A null tag list becomes an empty list in GetTags.
            card.AddComponentParameter(164, "Tags", GetTags(t.Tags));
            card.CloseComponent();
            card.AddMarkupContent(165, "\n                           ");

            card.OpenElement(166, "div");
            card.AddAttribute(167, "class", "dfm-card-user-name");
            // Templates owned by the same two fixed IDs get the decagram icon, and all other
            // designers get the account icon.
            if (t.UserId == "0BECCA9A-6F10-4A88-8753-921195D08853" || t.UserId == "9DEBF7DC-F58C-4667-BACF-A6BFD18352EB")
            {
                card.OpenComponent<MIcon>(168);
                card.AddComponentParameter(169, "Color", "orange");
                card.AddComponentParameter(170, "Size", (StringNumber)12);
                card.AddAttribute(171, "ChildContent", (RenderFragment)(icon => icon.AddContent(172, "mdi-check-decagram")));
                card.CloseComponent();
            }
            else
            {
                card.OpenComponent<MIcon>(173);
                card.AddComponentParameter(174, "Icon", (Icon)ICONS.Account);
                card.AddComponentParameter(175, "Size", (StringNumber)12);
                card.CloseComponent();
            }
            card.OpenElement(176, "span");
            card.AddAttribute(177, "style", "color:#9E9E9E;padding-top: 2px;margin-left:2px;font-size:0.55rem");
            card.AddContent(178, t.UserDisplayName);
            card.CloseElement();
            card.CloseElement();
        }

        /// <summary>
        /// The success message is shown only after the parent's clipboard action finishes.
        /// </summary>
        private async void Share(string id)
        {
            await ClipboardAction.Invoke(id);
            Common.ShowMsg(PopupService, "已复制ID到剪贴板", AlertTypes.Success);
        }
        bool showLogin = false;
        bool loading = false;
        /// <summary>
        /// On non-web devices a login is required first, and if it is missing this opens the login
        /// dialog and stops; on web no login check is made. The result of api.Download picks the
        /// message, and on success the local templates are read again and, for a logged-in user, a
        /// like is recorded.
        /// </summary>
        private async void Download(string watermarkId, string userId)
        {

            if (Global.DeviceType != DeviceType.Web)
            {
                if (Global.CurrentUser == null || string.IsNullOrEmpty(Global.CurrentUser.ID))
                {
                    showLogin = true;
                    // 提示先登录
                    return;
                }
            }
            var msg = "";
            AlertTypes type = AlertTypes.Success;
            if (await api.Download(watermarkId, userId))
            {
                type = AlertTypes.Success;
                msg = "下载成功";
                // 重新读取本地模板，首页随之列出刚下载的模板（与关闭模板管理时相同）
                await Global.InitTemplateMarket(api);
                if (Global.CurrentUser != null && !string.IsNullOrEmpty(Global.CurrentUser.ID))
                {
                    api.AddILike(Global.CurrentUser.ID, watermarkId);
                }
            }
            else
            {
                type = AlertTypes.Error;
                msg = "下载失败";
            }
            Common.ShowMsg(PopupService, msg, type);
        }
        /// <summary>
        /// Drives the preview dialog, set by a card's full-screen button and cleared by the dialog.
        /// </summary>
        bool FocusImageShow = false;
        /// <summary>
        /// Reacts only to Enter. Text is matched as a substring of Desc or UserDisplayName, or as
        /// an exact WatermarkId, with ordinal, case-sensitive string comparison.
        /// </summary>
        private void OnKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                SearchList = ZipedTemplates.AsEnumerable();
                if (!string.IsNullOrEmpty(Search))
                {
                    // Where is deferred and the lambda reads the Search field, so the filter is
                    // run again at each render using the text in the box at that moment.
                    SearchList = ZipedTemplates.Where(x => x.Desc.Contains(Search) || x.WatermarkId == Search || x.UserDisplayName.Contains(Search));
                }
                StateHasChanged();
            }
        }
        /// <summary>
        /// The merged, de-duplicated template list from LoadTemplates. Search and the designer
        /// sections read from it.
        /// </summary>
        List<Shared.Models.WMZipedTemplate> ZipedTemplates = new();

        /// <summary>
        /// Null until Enter is pressed. After that it holds a deferred query over ZipedTemplates.
        /// </summary>
        IEnumerable<Shared.Models.WMZipedTemplate> SearchList;

        List<Shared.Models.WMZipedTemplate> newest = new();

        /// <summary>
        /// Used to build the designer sections, to leave those designers out of "热门" and "最新", and
        /// to grey the bell on their cards.
        /// </summary>
        List<string> subUser = new List<string>();

        /// <summary>
        /// With no logged-in user this returns an empty list without calling the server. On a
        /// failed response it shows the server message and still returns an empty list, so loading
        /// goes on without designer sections.
        /// </summary>
        private async Task<List<string>> LoadSubscribedUserList()
        {
            if (Global.CurrentUser == null || string.IsNullOrEmpty(Global.CurrentUser.ID))
            {
                return new List<string>();
            }
            var res = await api.GetISubscribed(Global.CurrentUser.ID);
            if (res.success)
            {
                return res.data;
            }
            else
            {
                Common.ShowMsg(PopupService, res.message?.content, AlertTypes.Error);
                return new List<string>();
            }
        }
        /// <summary>
        /// Does nothing without a logged-in user. Whatever SubscribeUser returns, LoadTemplates
        /// then fetches everything again, so the bell colours, designer sections and page count all
        /// match the new subscription list.
        /// </summary>
        private async void Subscribe(string userId)
        {
            if (Global.CurrentUser == null || string.IsNullOrEmpty(Global.CurrentUser.ID))
            {
                return;
            }
            await api.SubscribeUser(Global.CurrentUser.ID, userId);
            await LoadTemplates();
        }

        /// <summary>
        /// Flips Visible locally only when the server reports success and returns true, which
        /// updates the button colour and label. The card stays in the lists until the next load,
        /// and that load's Visible filter then leaves it out.
        /// </summary>
        private async void TakeOffOnShop(WMZipedTemplate t)
        {
            if (Global.CurrentUser == null || string.IsNullOrEmpty(Global.CurrentUser.ID))
            {
                return;
            }

            var res = await api.TakeOffWatermark(t.WatermarkId);
            if (res.success && res.data)
            {
                t.Visible = !t.Visible;
                StateHasChanged();
            }
        }
        /// <summary>
        /// Sets the template lists to null, then raises OnCloseEvt when the parent attached a
        /// handler.
        /// </summary>
        public void Dispose()
        {
            ZipedTemplates = null;
            newest = null;
            sections = null;
            if (OnCloseEvt.HasDelegate)
            {
                OnCloseEvt.InvokeAsync();
            }
        }
        /// <summary>
        /// A null list gives an empty result. Otherwise each tag becomes one BlockTextTag with the
        /// same fixed colour values, so ["a", "b"] gives two tags.
        /// </summary>
        public List<BlockTextTag> GetTags(List<string> tags)
        {
            if (tags == null)
            {
                return new List<BlockTextTag>();
            }
            return tags.Select(x => new BlockTextTag(x, "#1976d2", "white")).ToList();
        }

        /// <summary>
        /// Replaces only the last section, "最新", with the slice for that page and leaves the other
        /// sections as they are.
        /// </summary>
        private void PageChanged(int page)
        {
            // The EventCallback is created with this component as receiver, so the component
            // renders again after this handler returns and the pager and new slice show without
            // calling StateHasChanged.
            start = page;
            // Removing the last entry relies on LoadTemplates having added "最新" last. The
            // designer, "推荐", "热门" and "拼图" sections come before it.
            sections.RemoveAt(sections.Count() - 1);
            sections.Add(Tuple.Create("最新", newest.Where(x => !subUser.Contains(x.UserId)).Skip((start - 1) * 12).Take(12).ToList()));
        }
    }
}

/*
 * Shows the user's profile and settings screen and runs the in-app update. BuildRenderTree draws a
 * user card (profile details when a user ID is set, sign-in and sign-up buttons otherwise), a
 * version panel with an optional download bar, several action panels, three bottom sheets and an
 * update overlay. Each sheet or overlay is shown or hidden by one of the private bool fields.
 * OnInitializedAsync checks for an update, opens the overlay if one exists, and subscribes a
 * handler that reacts when pages pushed from here are popped; Dispose removes that handler. Update
 * starts the download through the injected client, whose progress callback refreshes a percentage
 * shown by the bar and the overlay.
 */
using System;
using System.Threading.Tasks;
using Masa.Blazor;
using Masa.Blazor.Presets;
using Masa.Blazor.Presets.PageStack;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Watermark.Razor.Components.Layout;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Razor.BlazorPages;

/// <summary>
/// The page is reachable at /settings inside MainLayout, and it derives from the page-stack base,
/// which supplies the stack navigation used by the pushes below.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/settings")]
public class SettingPage : PStackPageBase, IDisposable
{
    /// <summary>
    /// These flags are read during rendering, so changing one only shows on screen after a
    /// re-render, either from an EventCallback or from an explicit StateHasChanged.
    /// </summary>
    private bool openVip = false;
    private bool updateAvailable = false;
    /// <summary>
    /// Holds a percentage from 0 to 100. Apart from 0, only multiples of 5 are ever stored here, so
    /// the bar moves in 5% steps; 0 means no download is in progress.
    /// </summary>
    private int DownLoadProgress = 0;
    /// <summary>
    /// This flag is true while Update awaits the download. It blocks a second download from
    /// starting.
    /// </summary>
    private bool updating = false;
    private bool openLogoDialog = false;
    private bool showUpdateOverlay = false;
    private bool ShowQuestion { get; set; } = false;
    private bool ShowUserInfo = false;

    /// <summary>
    /// Render-tree sequence numbers must stay fixed literals for Blazor's diffing to match frames
    /// between renders. If you insert markup here, give it new numbers instead of renumbering the
    /// existing frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, @"<style>
    .mud-overlay .mud-overlay-content {
        width: 60%;
    }

    .mud-switch {
        margin-left: 0px;
        margin-right: 0px;
        margin-inline-start: 0px;
        margin-inline-end: 0px;
        margin-right: 0px;
    }

</style>
");
        __builder.OpenComponent<MToolbar>(1);
        __builder.AddComponentParameter(2, "Dense", true);
        __builder.AddComponentParameter(3, "Flat", true);
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(5, "<div style=\"display:flex;flex-direction:column;\"><span>我的</span>\n        <div style=\"height:2px;border-radius:4px;\" class=\"primary\"></div></div>");
        }));
        __builder.CloseComponent();


        // A user counts as signed in only when a current user object exists and its ID is
        // non-empty; any other state gets the sign-in and sign-up card.
        if (Global.CurrentUser != null && !string.IsNullOrEmpty(Global.CurrentUser.ID))
        {
            __builder.OpenComponent<MCard>(6);
            __builder.AddComponentParameter(7, "Style", "padding:10px;margin:10px 16px 20px 16px;background:" + MudBlazor.Colors.Gray.Lighten4);
            __builder.AddComponentParameter(8, "Flat", true);
            __builder.AddAttribute(9, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(10, "div");
                __builder2.AddAttribute(11, "style", "display:flex;align-items:center;justify-content: flex-start");
                // If the user has a non-empty image URL it is shown in a 50×50 avatar; otherwise a
                // primary-colored account icon is used.
                if (!string.IsNullOrEmpty(Global.CurrentUser.IMG))
                {
                    __builder2.OpenComponent<MAvatar>(12);
                    __builder2.AddComponentParameter(13, "Height", (StringNumber)50);
                    __builder2.AddComponentParameter(14, "Width", (StringNumber)50);
                    __builder2.AddAttribute(15, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<MImage>(16);
                        __builder3.AddComponentParameter(17, "Src", Global.CurrentUser.IMG);
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                }
                else
                {
                    __builder2.OpenComponent<MIcon>(18);
                    __builder2.AddComponentParameter(19, "Color", "primary");
                    __builder2.AddComponentParameter(20, "Style", "float:left;");
                    __builder2.AddAttribute(21, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.AddContent(22, ICONS.Account);
                    }));
                    __builder2.CloseComponent();
                }
                __builder2.OpenElement(23, "div");
                __builder2.AddAttribute(24, "style", "display: flex; align-items: flex-start;flex-direction: column;justify-content: center;");
                __builder2.AddAttribute(25, "class", "ml-2");
                __builder2.OpenElement(26, "p");
                __builder2.AddAttribute(27, "class", "font-weight-medium");
                // The display name is colored orange for VIP users and black for everyone else.
                __builder2.AddAttribute(28, "style", "color:" + (Global.CurrentUser.IsVIP ? "orange" : "black") + ";display:flex;align-items:center;margin:0px");
                __builder2.AddContent(29, Global.CurrentUser.DISPLAY_NAME);

                // On iOS neither the VIP badge nor the button to open a membership is rendered. On
                // other devices, VIP users get the badge and non-VIP users get the button, which
                // opens the VIP sheet through OpenVip.
                if (Global.CurrentUser.IsVIP && Global.DeviceType != DeviceType.IOS)
                {
                    __builder2.OpenComponent<Parts.IconVip>(30);
                    __builder2.CloseComponent();

                }
                else if (Global.DeviceType != DeviceType.IOS)
                {
                    __builder2.OpenComponent<MButton>(31);
                    __builder2.AddComponentParameter(32, "Outlined", true);
                    __builder2.AddComponentParameter(33, "Class", "ml-5");
                    __builder2.AddComponentParameter(34, "Small", true);
                    __builder2.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenVip));
                    __builder2.AddAttribute(36, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.AddMarkupContent(37, "开通会员");
                    }));
                    __builder2.CloseComponent();
                }

                __builder2.CloseElement();
                __builder2.AddMarkupContent(38, "\n                ");
                __builder2.OpenElement(39, "p");
                __builder2.AddAttribute(40, "class", "font-weight-light ma-0");
                __builder2.AddContent(41, Global.CurrentUser.USER_NAME);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                // The coin count and the membership expiry label are also left out on iOS.
                if (Global.DeviceType != DeviceType.IOS)
                {

                    __builder2.OpenElement(42, "div");
                    __builder2.AddAttribute(43, "Style", "display:flex;align-items:center;line-height: 32px;");
                    __builder2.OpenComponent<Parts.IconCoin>(44);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(45, "\n                ");
                    __builder2.OpenComponent<Parts.Label>(46);
                    __builder2.AddComponentParameter(47, "Name", Global.CurrentUser.COINS.ToString() ?? "");
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(48, "\n                ");
                    __builder2.OpenComponent<Parts.Label>(49);
                    __builder2.AddComponentParameter(50, "Name", $"会员到期时间：{Global.CurrentUser.EXPIRE_DATE}");
                    __builder2.AddComponentParameter(51, "Class", "ml-4");
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }
        else
        {

            __builder.OpenComponent<MCard>(52);
            __builder.AddComponentParameter(53, "Style", "padding:10px;" + cardStyle);
            __builder.AddComponentParameter(54, "Flat", true);
            __builder.AddAttribute(55, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MRow>(56);
                __builder2.AddAttribute(57, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MButton>(58);
                    // After this page is pushed and later popped, the PageClosed handler calls
                    // ReLogin so the new session is picked up.
                    __builder3.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavController.Push("/login", false)));
                    __builder3.AddComponentParameter(60, "Text", true);
                    __builder3.AddAttribute(61, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(62, "登录");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(63, "\n            ");
                    __builder3.OpenComponent<MButton>(64);
                    // Popping the /signup/0 page also triggers ReLogin in the PageClosed handler.
                    __builder3.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavController.Push("/signup/0", false)));
                    __builder3.AddComponentParameter(66, "Text", true);
                    __builder3.AddAttribute(67, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(68, "注册");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
        __builder.OpenComponent<MCard>(69);
        __builder.AddComponentParameter(70, "Style", cardStyle);
        __builder.AddComponentParameter(71, "Flat", true);
        __builder.AddComponentParameter(72, "class", "pa-3");
        __builder.AddAttribute(73, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<Parts.SettingPanel>(74);
            // Tapping the version panel calls the same Update used by the overlay, so it does
            // nothing unless a check has found an update and no download is running.
            __builder2.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create(this, Update));
            __builder2.AddComponentParameter(76, "Icon", ICONS.ArrowRight);
            __builder2.AddAttribute(77, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<MRow>(78);
                __builder3.AddComponentParameter(79, "style", "align-items: center");
                __builder3.AddAttribute(80, "ChildContent", (RenderFragment)(__builder4 =>
                {

                    // The version number is appended directly to the label text, with no
                    // separator.
                    __builder4.AddContent(81, "当前版本" + ClientInstance.GetVersion().ToString());
                    // The "new" chip appears only when the update check at initialization returned
                    // true.
                    if (updateAvailable)
                    {
                        __builder4.OpenComponent<MChip>(82);
                        __builder4.AddComponentParameter(83, "Small", true);
                        __builder4.AddComponentParameter(84, "Color", "error");
                        __builder4.AddAttribute(85, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.AddContent(86, "new");
                        }));
                        __builder4.CloseComponent();
                    }
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
            // The progress bar is rendered only while DownLoadProgress is above 0. Update sets it
            // back to 0 when the download finishes, which removes the bar again.
            if (DownLoadProgress > 0)
            {
                __builder2.OpenComponent<MProgressLinear>(87);
                __builder2.AddComponentParameter(88, "Color", "primary");
                __builder2.AddComponentParameter(89, "Value", (double)DownLoadProgress);
                __builder2.AddComponentParameter(90, "Class", "mr-5");
                __builder2.AddComponentParameter(91, "style", "width:auto");
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(92, "\n\n");
        __builder.OpenComponent<MCard>(93);
        __builder.AddComponentParameter(94, "Flat", true);
        __builder.AddComponentParameter(95, "Style", cardStyle);
        __builder.AddComponentParameter(96, "Class", "pa-3");
        __builder.AddAttribute(97, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<Parts.SettingPanel>(98);
            // Sets the flag bound to the logo bottom sheet. The EventCallback re-renders the page,
            // which opens the sheet.
            __builder2.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create(this, () => openLogoDialog = true));
            __builder2.AddComponentParameter(100, "Text", "导入图标");
            __builder2.AddComponentParameter(101, "Icon", ICONS.ArrowRight);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(102, "\n\n    ");
            __builder2.OpenComponent<MDivider>(103);
            __builder2.AddComponentParameter(104, "Class", "my-2");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(105, "\n    ");
            __builder2.OpenComponent<Parts.SettingPanel>(106);
            // Copies the same number that the panel displays and then shows a success message.
            __builder2.AddComponentParameter(107, "OnClick", EventCallback.Factory.Create(this, () =>
            {
                CopyClipboard("100200300");
            }));
            __builder2.AddComponentParameter(108, "Text", "交流群：100200300");
            __builder2.AddComponentParameter(109, "Icon", ICONS.ArrowRight);

            __builder2.CloseComponent();
            __builder2.AddMarkupContent(110, "\n    ");
            __builder2.OpenComponent<MDivider>(111);
            __builder2.AddComponentParameter(112, "Class", "my-2");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(113, "\n    ");
            __builder2.OpenComponent<Parts.SettingPanel>(114);
            // Opens the questions bottom sheet by setting the property bound to its Value.
            __builder2.AddComponentParameter(115, "OnClick", EventCallback.Factory.Create(this, () =>
            {
                ShowQuestion = true;
            }));
            __builder2.AddComponentParameter(116, "Text", "常见问题");
            __builder2.AddComponentParameter(117, "Icon", ICONS.ArrowRight);

            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(118, "\n\n");
        __builder.OpenComponent<MCard>(119);
        __builder.AddComponentParameter(120, "Style", cardStyle);
        __builder.AddComponentParameter(121, "Flat", true);
        __builder.AddComponentParameter(122, "Class", "pa-3");
        __builder.AddAttribute(123, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<Parts.SettingPanel>(124);
            __builder2.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create(this, async () =>
            {

                // The user is replaced before the stored account is cleared, so the re-render that
                // runs after this awaited handler finishes shows the new user state.
                Global.CurrentUser = new WMLoginChildModel();
                // 清掉保存的账号，ReLogin 不再把它登录回来
                await Global.WriteAccount2LocalAsync(null, null);
            }));
            __builder2.AddComponentParameter(126, "Text", "切换账号");
            __builder2.AddComponentParameter(127, "Icon", ICONS.Exit);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(128, "\n    ");
            __builder2.OpenComponent<MDivider>(129);
            __builder2.AddComponentParameter(130, "Class", "my-2");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(131, "\n    ");
            __builder2.OpenComponent<Parts.SettingPanel>(132);
            // OpenSettings both navigates and changes the status color; the PageClosed handler
            // sets it back to white when that page is popped.
            __builder2.AddComponentParameter(133, "OnClick", EventCallback.Factory.Create(this, OpenSettings));
            __builder2.AddComponentParameter(134, "Text", "设置");
            __builder2.AddComponentParameter(135, "Icon", ICONS.Setting);
            __builder2.CloseComponent();
            // The data panel is rendered only when the current user's ID equals one of these two
            // fixed IDs. The null-conditional access keeps the check false when there is no user.
            if (Global.CurrentUser?.ID == "0BECCA9A-6F10-4A88-8753-921195D08853" || Global.CurrentUser?.ID == "9DEBF7DC-F58C-4667-BACF-A6BFD18352EB")
            {
                __builder2.OpenComponent<MDivider>(136);
                __builder2.AddComponentParameter(137, "Class", "my-2");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(138, "\n        ");
                __builder2.OpenComponent<Parts.SettingPanel>(139);
                __builder2.AddComponentParameter(140, "OnClick", EventCallback.Factory.Create(this, () => NavController.Push("/dms", false)));
                __builder2.AddComponentParameter(141, "Text", "数据");
                __builder2.AddComponentParameter(142, "Icon", ICONS.ArrowRight);
                __builder2.CloseComponent();
            }
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(143, "\n\n");
        __builder.OpenComponent<MBottomSheet>(144);
        __builder.AddComponentParameter(145, "ContentStyle", "height:60%;");
        // Value and ValueChanged form a two-way binding, so when the sheet closes itself (for
        // example, by a swipe or an outside tap) the openVip field is updated to match.
        __builder.AddComponentParameter(146, "Value", openVip);
        __builder.AddComponentParameter(147, "ValueChanged", EventCallback.Factory.Create(this, (bool __value) => openVip = __value));
        __builder.AddAttribute(148, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<MSheet>(149);
            __builder2.AddComponentParameter(150, "Style", "height:100%;overflow:auto");
            __builder2.AddAttribute(151, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<VipDialog>(152);
                // When the VIP dialog raises this callback, OnImageTouched closes the sheet
                // whatever bool it receives.
                __builder3.AddComponentParameter(153, "OnImageTouched", EventCallback.Factory.Create<bool>(this, OnImageTouched));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(154, "\n\n\n\n");
        __builder.OpenComponent<MBottomSheet>(155);
        __builder.AddComponentParameter(156, "ContentStyle", "height:60%;");
        // Two-way bound like the VIP sheet. openLogoDialog is only ever set to true by the logo
        // panel and set back by the sheet itself.
        __builder.AddComponentParameter(157, "Value", openLogoDialog);
        __builder.AddComponentParameter(158, "ValueChanged", EventCallback.Factory.Create(this, (bool __value) => openLogoDialog = __value));
        __builder.AddAttribute(159, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<MSheet>(160);
            __builder2.AddComponentParameter(161, "Style", "height:100%;overflow:auto");
            __builder2.AddAttribute(162, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<Watermark.Razor.Components.LogoDialogContent>(163);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(164, "\n\n");
        __builder.OpenComponent<MBottomSheet>(165);
        __builder.AddComponentParameter(166, "ContentStyle", "height:60%;");
        __builder.AddComponentParameter(167, "Value", ShowQuestion);
        __builder.AddComponentParameter(168, "ValueChanged", EventCallback.Factory.Create(this, (bool __value) => ShowQuestion = __value));
        __builder.AddAttribute(169, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<MSheet>(170);
            __builder2.AddComponentParameter(171, "Style", "height:100%;overflow:auto");
            __builder2.AddAttribute(172, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<Watermark.Razor.Components.QuestionDialog>(173);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(174, "\n\n");
        // The update overlay is opened by OnInitializedAsync when a newer version exists. Its high
        // z-index keeps it above the page content and the sheets.
        __builder.OpenComponent<MOverlay>(175);
        __builder.AddComponentParameter(176, "Absolute", true);
        __builder.AddComponentParameter(177, "ZIndex", 99999);
        __builder.AddComponentParameter(178, "Value", showUpdateOverlay);
        __builder.AddComponentParameter(179, "ValueChanged", EventCallback.Factory.Create(this, (bool __value) => showUpdateOverlay = __value));
        __builder.AddAttribute(180, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenComponent<Watermark.Razor.Components.UpdateDialog>(181);
            // Closing the overlay only hides it. An update found at initialization can still be
            // started from the version panel.
            __builder2.AddComponentParameter(182, "CloseEvt", EventCallback.Factory.Create(this, () =>
            {
                showUpdateOverlay = false;
            }));
            __builder2.AddComponentParameter(183, "UpdateEvt", EventCallback.Factory.Create(this, Update));
            // The overlay receives the same progress field as the bar, so both show the same
            // value. The value reaches the dialog only on a re-render of this page.
            __builder2.AddComponentParameter(184, "DownLoadProgress", DownLoadProgress);
            __builder2.AddComponentParameter(185, "UpdateMessage", ClientInstance.UpdateMessage);
            __builder2.AddComponentParameter(186, "UpdateVersion", ClientInstance.UpdateVersion);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// The card style is rebuilt on each access and shared by every card except the signed-in
    /// profile card, which has its own margins.
    /// </summary>
    private string cardStyle => "margin:20px 16px;background:" + MudBlazor.Colors.Gray.Lighten4;

    [Inject]
    IClientInstance ClientInstance { get; set; }

    protected override async Task OnInitializedAsync()
    {

        // The client is asked about updates for the literal product key given here. The result
        // drives the "new" chip, the overlay, and the guard in Update.
        updateAvailable = await ClientInstance.CheckUpdate("WatermarkAndroid");
        if (updateAvailable)
        {
            showUpdateOverlay = true;
        }

        // Subscribed once per page instance and removed in Dispose. It runs whenever any page pushed from here is popped.
        NavController.PageClosed += pageClosed = (sender, args) =>
        {
            // Every pop resets the status color to white. This undoes the gray color OpenSettings
            // sets, whichever page was closed.
            ClientInstance.SetColor("#FFFFFF");
            // Returning from the login page triggers a fresh sign-in with whatever account the
            // client now holds.
            if (args.RelativeUri == "/login")
            {
                ClientInstance.ReLogin();
            }
            else if (args.RelativeUri == "/appsetting")
            {
                StateHasChanged();
            }
            else if (args.RelativeUri == "/signup/0")
            {
                ClientInstance.ReLogin();
            }
            // Re-renders after every pop so the user card reflects any login or settings change
            // made on the popped page.
            StateHasChanged();
        };


    }
    /// <summary>
    /// The method is async void, so the EventCallback that invokes it re-renders as soon as the
    /// first await is reached. The explicit StateHasChanged at the end is therefore what shows the
    /// finished state.
    /// </summary>
    private async void Update()
    {
        // The haptic feedback runs before the guard, so every tap is felt even when it is ignored.
        ClientInstance.Haptic();
        // Ignores the tap when no update was found or while a download is running.
        // Without this, the same download could start a second time.
        if (!updateAvailable || updating)
        {
            return;
        }
        updating = true;
        // The client reports progress through DownloadProgressChanged while this call is awaited.
        await ClientInstance.Update(DownloadProgressChanged);
        updating = false;
        // Resetting to 0 hides the progress bar and marks no download in progress.
        DownLoadProgress = 0;
        StateHasChanged();
    }
    /// <summary>
    /// The progress callback passes bytes read so far and total bytes.
    /// </summary>
    private void DownloadProgressChanged(long readLength, long allLength)
    {
        // The callback can arrive off the renderer's thread, and StateHasChanged must run on the
        // component's dispatcher. InvokeAsync moves the update onto that dispatcher.
        InvokeAsync(() =>
        {
            // The multiplication happens before the division in long arithmetic, so precision is
            // kept for large files. For example, 512 of 1024 bytes gives 51200 / 1024 = 50.
            int progress = (int)(readLength * 100 / allLength);
            // Only nonzero multiples of 5 are applied, which limits re-renders to at most 20 per
            // download. For example, 300 of 1024 bytes gives 29, which is skipped.
            if (progress > 0 && progress % 5 == 0)
            {
                DownLoadProgress = progress;
                StateHasChanged();

            }
        });
    }
    /// <summary>
    /// Waits for the clipboard write before showing the success popup through the injected popup
    /// service.
    /// </summary>
    private async void CopyClipboard(string text)
    {
        await ClientInstance.SetTextAsync(text);
        Common.ShowMsg(PopupService, "已复制到剪贴板", AlertTypes.Success);
    }
    /// <summary>
    /// The nav controller
    /// </summary>
    [Inject]
    PageStackNavController NavController { get; set; }
    /// <summary>
    /// The handler is kept in this field so that Dispose can remove the exact delegate added in
    /// OnInitializedAsync; a lambda written inline could not be unsubscribed.
    /// </summary>
    private EventHandler<Masa.Blazor.Presets.PageStack.NavController.PageStackPageClosedEventArgs> pageClosed;
    /// <summary>
    /// Without this removal, later pops would still run the handler, calling StateHasChanged on a
    /// page that is no longer live.
    /// </summary>
    public void Dispose() => NavController.PageClosed -= pageClosed;
    private void NavControllerOnPageClosed(object sender, Masa.Blazor.Presets.PageStack.NavController.PageStackPageClosedEventArgs e)
    {
        System.Console.Out.WriteLine(e.RelativeUri + " closed");


    }

    private void OpenLoginDialog()
    {
        NavController.Push("/login", false);
    }
    [Inject]
    IPopupService PopupService { get; set; }

    /// <summary>
    /// The bool argument is ignored; any touch closes the VIP sheet. StateHasChanged is called here
    /// so the sheet closes on screen.
    /// </summary>
    private void OnImageTouched(bool f)
    {
        openVip = false;
        StateHasChanged();
    }
    /// <summary>
    /// Gives haptic feedback and opens the VIP sheet. The re-render comes from the EventCallback
    /// that calls this method.
    /// </summary>
    private void OpenVip()
    {
        ClientInstance.Haptic();
        openVip = true;
    }
    /// <summary>
    /// The status color is switched to gray when the app settings page opens; the PageClosed
    /// handler sets it back to white when that page is popped.
    /// </summary>
    private void OpenSettings()
    {
        NavController.Push("/appsetting", false);
        ClientInstance.SetColor("#F5F5F5");
    }
}

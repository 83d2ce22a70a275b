/*
 * Renders a MudBlazor dialog that registers an account or updates one, depending on FuncType, and
 * sends the form to a server API. BuildRenderTree builds the form by hand and binds each input to
 * a private property through ValueChanged callbacks, so those properties hold the latest input
 * when the confirm button calls LoginOK. LoginOK checks the values in a fixed order, calls
 * Register when FuncType is 0 and UpdateUserInfo for any other value, stores the returned user in
 * Global.CurrentUser and closes the dialog with true. SendVerificationCode asks for a mail code
 * and shares _processing and _processingTime with the render tree to run a 60-second countdown on
 * the send button.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components
{
    /// <summary>
    /// Builds its markup in C# by overriding BuildRenderTree instead of using a Razor template, and
    /// reports results through the injected Snackbar and the cascaded dialog instance.
    /// </summary>
    public class SignUpDialog : ComponentBase
    {
        /// <summary>
        /// Path markup passed as the Icon of the header's back button.
        /// </summary>
        private const string BackIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.41 16.59L10.83 12l4.58-4.59L14 6l-6 6 6 6 1.41-1.41z\"/>";

        /// <summary>
        /// Full SVG markup written raw at the top of the form through AddMarkupContent, so it is
        /// inserted as HTML rather than encoded as text.
        /// </summary>
        private const string SignUpIcon = "<svg t=\"1715438131969\" class=\"icon\" viewBox=\"0 0 1024 1024\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" p-id=\"5377\" width=\"128\" height=\"128\"><path d=\"M325.931707 364.643902a218.536585 217.287805 90 1 0 434.57561 0 218.536585 217.287805 90 1 0-434.57561 0Z\" fill=\"#E3EFFF\" p-id=\"5378\"></path><path d=\"M754.263415 621.892683c3.746341-6.243902 1.24878-13.736585-4.995122-17.482927-54.946341-31.219512-116.136585-51.2-179.824391-58.692683C659.356098 513.24878 724.292683 428.331707 724.292683 327.180488 724.292683 199.804878 620.643902 96.156098 493.268293 96.156098S263.492683 199.804878 263.492683 327.180488c0 104.897561 69.931707 193.560976 166.087805 222.282927-186.068293 32.468293-337.170732 172.331707-380.878049 362.146341-1.24878 6.243902 2.497561 13.736585 8.741463 14.985366h2.497561c6.243902 0 11.239024-3.746341 12.487805-9.990244 47.453659-206.04878 228.526829-349.658537 439.570732-349.658537 78.673171 0 156.097561 19.980488 223.531707 58.692683 7.492683 3.746341 14.985366 1.24878 18.731708-3.746341zM288.468293 327.180488c0-113.639024 92.409756-206.04878 204.8-206.048781S699.317073 213.541463 699.317073 327.180488s-92.409756 206.04878-204.8 206.04878-206.04878-92.409756-206.04878-206.04878zM962.809756 779.239024h-111.141463v-111.141463c0-7.492683-4.995122-12.487805-12.487805-12.487805s-12.487805 4.995122-12.487805 12.487805v111.141463h-111.141463c-7.492683 0-12.487805 4.995122-12.487805 12.487805s4.995122 12.487805 12.487805 12.487805h111.141463v111.141464c0 7.492683 4.995122 12.487805 12.487805 12.487804s12.487805-4.995122 12.487805-12.487804v-111.141464h111.141463c7.492683 0 12.487805-4.995122 12.487805-12.487805s-6.243902-12.487805-12.487805-12.487805z\" fill=\"#25232E\" p-id=\"5379\"></path></svg>\n            ";

        /// <summary>
        /// Cascaded dialog instance, used to close the dialog with false from the back button and
        /// with true after a successful submit.
        /// </summary>
        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        /// <summary>
        /// Controls which fields render: 1 hides the display-name field, 2 shows the old-password
        /// field and hides the verification-code row. LoginOK sends 0 to Register and every other
        /// value to UpdateUserInfo.
        /// </summary>
        [Parameter]
        public int FuncType { get; set; } = 0; // 0 - 注册 1 - 找回 2 - 修改

        /// <summary>
        /// When false, the toolbar holding the back button is left out of the dialog.
        /// </summary>
        [Parameter]
        public bool ShowHeader { get; set; } = true;

        /// <summary>
        /// These properties start as null and change only through the ValueChanged callbacks in
        /// BuildRenderTree, so they always reflect the last user input.
        /// </summary>
        private string? UserName { get; set; }
        private string? Password { get; set; }
        private string? OldPassword { get; set; }
        private string? CheckPassword { get; set; }
        private string? DisplayName { get; set; }

        /// <summary>
        /// Holds the last validation message. LoginOK empties it before its checks and treats any
        /// non-empty value as a reason to stop.
        /// </summary>
        private string? Error { get; set; }

        private string? Code { get; set; }



        /// <summary>
        /// While true, the send-code button is disabled and its label is replaced by
        /// _processingTime.
        /// </summary>
        private bool _processing;
        /// <summary>
        /// Seconds left in the countdown. SendVerificationCode sets it to 60 and the background
        /// loop lowers it by one each second.
        /// </summary>
        private int _processingTime;
        /// <summary>
        /// Bound to the consent checkbox. LoginOK refuses to submit while it is false.
        /// </summary>
        private bool agreePrivate = false;

        /// <summary>
        /// Each sequence number is a fixed constant tied to its call site, and Blazor's diff uses
        /// these numbers to match frames between renders. Conditional blocks keep their own
        /// numbers, so changing FuncType does not shift the frames after them. Any new frame needs
        /// its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "Style", "min-width:400px;");
            // This fragment runs again on every render and reads the current property values, so
            // visibility and the countdown text follow state changes once StateHasChanged runs.
            builder.AddComponentParameter(2, "DialogContent", (RenderFragment)(content =>
            {
                if (ShowHeader)
                {
                    content.OpenComponent<MudToolBar>(3);
                    content.AddComponentParameter(4, "Style", "height:40px;padding-left:2px;margin-left:-24px;");
                    content.AddComponentParameter(5, "ChildContent", (RenderFragment)(toolbar =>
                    {
                        toolbar.OpenComponent<MudIconButton>(6);
                        toolbar.AddComponentParameter(7, "Icon", BackIcon);
                        // Closing with false lets the caller tell a cancel apart from the true
                        // result sent after success.
                        toolbar.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Close<bool>(false)));
                        toolbar.CloseComponent();
                    }));
                    content.CloseComponent();
                }

                content.OpenComponent<MudForm>(9);
                content.AddComponentParameter(10, "Style", "text-align:center");
                content.AddComponentParameter(11, "ChildContent", (RenderFragment)(form =>
                {
                    form.AddMarkupContent(12, SignUpIcon);

                    form.OpenComponent<MudTextField<string>>(13);
                    form.AddComponentParameter(14, "Label", "邮箱账号");
                    form.AddComponentParameter(15, "Required", true);
                    form.AddComponentParameter(16, "RequiredError", "邮箱账号不能为空");
                    form.AddComponentParameter(17, "AutoFocus", true);
                    form.AddComponentParameter(18, "Margin", Margin.Dense);
                    form.AddComponentParameter(19, "Class", "mt-5");
                    // The Value and ValueChanged pair forms two-way binding. Without the callback,
                    // UserName would stay null and LoginOK would always reject the form.
                    form.AddComponentParameter(20, "Value", UserName);
                    form.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => UserName = value));
                    form.CloseComponent();

                    // The display-name field is hidden only for FuncType 1.
                    if (FuncType != 1)
                    {
                        form.OpenComponent<MudTextField<string>>(22);
                        form.AddComponentParameter(23, "Label", "用户名");
                        form.AddComponentParameter(24, "Required", true);
                        form.AddComponentParameter(25, "RequiredError", "用户名不能为空");
                        form.AddComponentParameter(26, "Margin", Margin.Dense);
                        form.AddComponentParameter(27, "Value", DisplayName);
                        form.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => DisplayName = value));
                        form.CloseComponent();
                    }

                    // The old-password field appears only for FuncType 2, and LoginOK sends its
                    // value as the model's PASSWORD.
                    if (FuncType == 2)
                    {
                        form.OpenComponent<MudTextField<string>>(29);
                        form.AddComponentParameter(30, "Label", "旧密码");
                        form.AddComponentParameter(31, "Required", true);
                        form.AddComponentParameter(32, "RequiredError", "密码不能为空");
                        form.AddComponentParameter(33, "Class", "mt-5");
                        form.AddComponentParameter(34, "InputType", InputType.Password);
                        form.AddComponentParameter(35, "Margin", Margin.Dense);
                        form.AddComponentParameter(36, "Value", OldPassword);
                        form.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => OldPassword = value));
                        form.CloseComponent();
                    }

                    form.OpenComponent<MudTextField<string>>(38);
                    form.AddComponentParameter(39, "Label", "密码");
                    form.AddComponentParameter(40, "Required", true);
                    form.AddComponentParameter(41, "RequiredError", "密码不能为空");
                    form.AddComponentParameter(42, "Class", "mt-5");
                    form.AddComponentParameter(43, "InputType", InputType.Password);
                    form.AddComponentParameter(44, "Margin", Margin.Dense);
                    form.AddComponentParameter(45, "Value", Password);
                    form.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Password = value));
                    form.CloseComponent();
                    // Whitespace markup between the two password fields; it only affects the
                    // rendered text spacing.
                    form.AddMarkupContent(47, "\n            ");

                    form.OpenComponent<MudTextField<string>>(48);
                    form.AddComponentParameter(49, "Label", "确认密码");
                    form.AddComponentParameter(50, "Required", true);
                    form.AddComponentParameter(51, "RequiredError", "密码不能为空");
                    form.AddComponentParameter(52, "Class", "mt-5");
                    form.AddComponentParameter(53, "InputType", InputType.Password);
                    form.AddComponentParameter(54, "Margin", Margin.Dense);
                    form.AddComponentParameter(55, "Value", CheckPassword);
                    form.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CheckPassword = value));
                    form.CloseComponent();

                    // The verification-code row, with its input and send button, is hidden only
                    // for FuncType 2.
                    if (FuncType != 2)
                    {
                        form.OpenComponent<MudStack>(57);
                        form.AddComponentParameter(58, "Row", true);
                        form.AddComponentParameter(59, "Justify", Justify.SpaceBetween);
                        form.AddComponentParameter(60, "Style", "display:flex;align-items:center;");
                        form.AddComponentParameter(61, "ChildContent", (RenderFragment)(stack =>
                        {
                            stack.OpenComponent<MudTextField<string>>(62);
                            stack.AddComponentParameter(63, "Label", "验证码");
                            stack.AddComponentParameter(64, "Required", true);
                            stack.AddComponentParameter(65, "RequiredError", "验证码不能为空");
                            stack.AddComponentParameter(66, "Margin", Margin.Dense);
                            stack.AddComponentParameter(67, "Value", Code);
                            stack.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Code = value));
                            stack.CloseComponent();
                            stack.AddMarkupContent(69, "\n                    ");

                            stack.OpenComponent<MudButton>(70);
                            // Disabled follows _processing, which blocks a new mail request during
                            // the countdown.
                            stack.AddComponentParameter(71, "Disabled", _processing);
                            stack.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendVerificationCode));
                            stack.AddComponentParameter(73, "Variant", Variant.Filled);
                            stack.AddComponentParameter(74, "Color", Color.Primary);
                            stack.AddComponentParameter(75, "Size", Size.Small);
                            stack.AddComponentParameter(76, "Style", "height:30px;");
                            stack.AddComponentParameter(77, "DisableElevation", true);
                            stack.AddComponentParameter(78, "ChildContent", (RenderFragment)(button =>
                            {
                                // During the countdown the label shows the remaining seconds, and
                                // the early return keeps the default label from also being
                                // emitted.
                                if (_processing)
                                {
                                    button.OpenComponent<MudText>(79);
                                    button.AddComponentParameter(80, "Typo", Typo.button);
                                    button.AddComponentParameter(81, "ChildContent", (RenderFragment)(text => text.AddContent(82, _processingTime)));
                                    button.CloseComponent();
                                    return;
                                }
                                button.OpenComponent<MudText>(83);
                                button.AddComponentParameter(84, "Typo", Typo.button);
                                button.AddComponentParameter(85, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(86, "发送验证码")));
                                button.CloseComponent();
                            }));
                            stack.CloseComponent();
                        }));
                        form.CloseComponent();
                    }

                    form.OpenComponent<MudCheckBox<bool>>(87);
                    form.AddComponentParameter(88, "Size", Size.Small);
                    form.AddComponentParameter(89, "Value", agreePrivate);
                    form.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => agreePrivate = value));
                    form.AddComponentParameter(91, "ChildContent", (RenderFragment)(checkbox =>
                    {
                        checkbox.AddMarkupContent(92, "同意 ");
                        checkbox.AddMarkupContent(93, "<a href=\"http://policy.example/private\">隐私协议</a>");
                    }));
                    form.CloseComponent();
                    form.AddMarkupContent(94, "\n            ");

                    form.OpenComponent<MudButton>(95);
                    form.AddComponentParameter(96, "FullWidth", true);
                    form.AddComponentParameter(97, "Variant", Variant.Filled);
                    // LoginOK returns void, so the callback treats it as finished at its first
                    // await. Updates made after that point show up only through its own
                    // StateHasChanged call.
                    form.AddComponentParameter(98, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginOK));
                    form.AddComponentParameter(99, "DisableElevation", true);
                    form.AddComponentParameter(100, "Class", "mt-5");
                    form.AddComponentParameter(101, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(102, "确定")));
                    form.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Validates the bound fields in an else-if chain, so only the first failing check is
        /// reported. On success it submits, updates Global.CurrentUser, closes the dialog and shows
        /// a result snackbar.
        /// </summary>
        public async void LoginOK()
        {
            var server = new APIHelper();

            // The model is built before validation from the current field values, with PK_ID taken
            // from Global.PrimaryKey.
            var model = new WMSysUser
            {
                PK_ID = Global.PrimaryKey,
                DISPLAY_NAME = DisplayName,
                USER_NAME = UserName,
                PASSWORD = Password,
                Code = Code 
            };
            // Reset so that a message left over from an earlier attempt does not block this one.
            Error = "";

            // 验证
            if(string.IsNullOrEmpty(UserName))
            {
                Error= "邮箱账号不能为空";
            } 
            else if (!System.Text.RegularExpressions.Regex.IsMatch(UserName, @"^[A-Za-z0-9\u4e00-\u9fa5]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$"))
            {
                Error = "邮箱格式不正确";
            }
            else if(string.IsNullOrEmpty(Password))
            {
                Error = "密码不能为空";
            }
            else if (string.IsNullOrEmpty(DisplayName) && FuncType == 0)
            {
                // The display name is required only when FuncType is 0. For FuncType 2 the field
                // is shown but this check does not apply.
                Error = "展示名不能为空";
            }
            else if (Password!=CheckPassword)
            {
                // Compared before the length check, so a mismatched pair is reported as a mismatch
                // even when the password is also too short.
                Error = "密码不一致";
            }
            else if (Password.Length < 9)
            {
                // Passwords must have at least 9 characters: "abcdefgh" (8) is rejected and
                // "abcdefghi" (9) passes.
                Error = "密码过短";
            }
            else if (!agreePrivate)
            {
                Error = "请勾选隐私协议";
            }
            // Any non-empty Error stops the submit before a server call is made.
            if (!string.IsNullOrEmpty(Error))
            {
                Common.ShowMsg(Snackbar, Error, Severity.Error);
                return;
            }

            API<WMSysUser> ret;
            if(FuncType == 0)
            {
                ret = await server.Register(model);
            } else
            {
                // On the update path PASSWORD carries the old password and the new password is
                // passed as a separate argument. When OldPassword is null, as with FuncType 1
                // where its field is hidden, an empty string is sent.
                model.PASSWORD = OldPassword??"";
                ret = await server.UpdateUserInfo(model, Password);
            }

            string info = "";
            Severity severity = Severity.Success;

            // Clears pending snackbars and moves them to the top center before the result message
            // is added.
            Snackbar.Clear();
            Snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;


            // Success needs all three: a response, its success flag and a returned user. Any other
            // case falls to the error branch.
            if (ret != null && ret.success && ret.data != null)
            {
                // Replaces the global current user with the server's returned data. IMG is set to
                // an empty string.
                Global.CurrentUser = new WMLoginChildModel()
                {
                    ID = ret.data.ID,
                    IMG = "",
                    DISPLAY_NAME = ret.data.DISPLAY_NAME,
                    USER_NAME = ret.data.USER_NAME,
                    EXPIRE_DATE = ret.data.EXPIRE_DATE,
                    COINS = ret.data.COINS
                };

                info = FuncType == 0 ? "注册并登录成功" : "修改成功";
                severity = Severity.Success;

                // Closes with true so the caller can tell a completed submit apart from the back
                // button's false.
                MudDialog.Close<bool>(true);

                this.StateHasChanged();
            }
            else
            {
                severity = Severity.Error;
                // Uses the server's message when there is one and a fixed fallback text otherwise,
                // for both register and update failures.
                info = ret?.message?.content ?? "注册失败";
            }

            // Added after the dialog closes on success, so the message stays visible after the
            // dialog is gone.
            Snackbar.Add(info, severity, config => { config.ShowCloseIcon = false; });
        }

        /// <summary>
        /// Checks the address with the same rules LoginOK uses, requests a mail code and then runs
        /// the button countdown. It is bound as a void method, so it renders at its first await
        /// with the button already disabled.
        /// </summary>
        private async void SendVerificationCode()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                Error = "邮箱不能为空";
                Common.ShowMsg(Snackbar, Error, Severity.Error);
                return;
            }
            else if (!System.Text.RegularExpressions.Regex.IsMatch(UserName, @"^[A-Za-z0-9\u4e00-\u9fa5]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$"))
            {
                Error = "邮箱格式不正确";
                Common.ShowMsg(Snackbar, Error, Severity.Error);
                return;
            }
            // While this is true, the send button is disabled and shows the remaining seconds
            // instead of its label. Set before the mail is requested, this blocks a second mail
            // request until the countdown ends.
            this._processing = true;
            // Set before the await, so the first render after the click already shows 60 on the
            // disabled button.
            this._processingTime = 60;
            var server= new APIHelper();
            var ret = await server.SendMail(UserName);
            if(ret==null || !ret.success)
            {
                // A failed send clears _processing, so the button stays usable for a retry.
                // A missing server message gives an empty snackbar text.
                this._processing = false;
                Common.ShowMsg(Snackbar, ret?.message?.content ?? "", Severity.Error);
                return;
            }
            // This success message is shown before the countdown starts, and the method does not
            // return until the countdown ends.
            Common.ShowMsg(Snackbar, "发送成功", Severity.Success);
            // The loop runs on a thread-pool thread and blocks it with Thread.Sleep for one second
            // per step. InvokeAsync moves each StateHasChanged call back onto the renderer's
            // context. Starting from 60, the button shows 59, 58 and so on down to 0 over about 60
            // seconds.
            await Task.Run(() =>
            {
                while (this._processingTime > 0)
                {
                    this._processingTime--;
                    Thread.Sleep(1000);
                    this.InvokeAsync(this.StateHasChanged);
                }
                // Clearing the flag after the loop re-enables the button and brings back its
                // normal label on the next render.
                this._processing = false;
            });
            // Renders once more after the countdown so the cleared _processing takes effect on
            // screen.
            this.StateHasChanged();
        }

        /// <summary>
        /// Injected snackbar service used for every validation, send and submit message in this
        /// component.
        /// </summary>
        [Inject]
        ISnackbar Snackbar { get; set; }
    }
}

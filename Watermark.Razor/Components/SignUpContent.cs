/*
 * Renders a form for registering or editing an account, with fields shown or hidden by the
 * FuncType parameter, and submits it through APIHelper. Each text field writes straight into a
 * private property through two-way binding. LoginOK checks those values in a fixed order, stops at
 * the first failure, then calls Register when FuncType is 0 and UpdateUserInfo otherwise. A
 * successful reply replaces Global.CurrentUser and raises CloseEvent. SendVerificationCode
 * requests a mailed code and runs a 60-second countdown in _processing and _processingTime, which
 * the render tree reads to disable the send button and show the seconds left.
 */
#pragma warning disable BL9993
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Masa.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Watermark.Razor.Parts;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components
{
    /// <summary>
    /// Form component whose input state lives in private properties. Parents set only FuncType and
    /// CloseEvent; every message goes through the injected PopupService via Common.ShowMsg.
    /// </summary>
    public class SignUpContent : ComponentBase
    {
        /// <summary>
        /// True from just before the mail request until the countdown ends or the send fails. While
        /// true, the send button is disabled and its caption becomes the remaining seconds.
        /// </summary>
        private bool _processing;

        /// <summary>
        /// Seconds left in the countdown. It is set to 60 before each send and lowered by one each
        /// second by the background loop in SendVerificationCode.
        /// </summary>
        private int _processingTime;

        /// <summary>
        /// Bound to the agreement checkbox. It starts false for each new component instance, and
        /// LoginOK refuses to submit while it is false.
        /// </summary>
        private bool agreePrivate;

        /// <summary>
        /// The integer passed with each frame is a Blazor sequence number that the renderer uses to
        /// match frames between renders. Each number must stay unique and fixed for its position,
        /// including inside the conditional blocks, or diffing can pair the wrong components.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<svg t=\"1715438131969\" class=\"icon\" viewBox=\"0 0 1024 1024\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" p-id=\"5377\" width=\"128\" height=\"128\"><path d=\"M325.931707 364.643902a218.536585 217.287805 90 1 0 434.57561 0 218.536585 217.287805 90 1 0-434.57561 0Z\" fill=\"#E3EFFF\" p-id=\"5378\"></path><path d=\"M754.263415 621.892683c3.746341-6.243902 1.24878-13.736585-4.995122-17.482927-54.946341-31.219512-116.136585-51.2-179.824391-58.692683C659.356098 513.24878 724.292683 428.331707 724.292683 327.180488 724.292683 199.804878 620.643902 96.156098 493.268293 96.156098S263.492683 199.804878 263.492683 327.180488c0 104.897561 69.931707 193.560976 166.087805 222.282927-186.068293 32.468293-337.170732 172.331707-380.878049 362.146341-1.24878 6.243902 2.497561 13.736585 8.741463 14.985366h2.497561c6.243902 0 11.239024-3.746341 12.487805-9.990244 47.453659-206.04878 228.526829-349.658537 439.570732-349.658537 78.673171 0 156.097561 19.980488 223.531707 58.692683 7.492683 3.746341 14.985366 1.24878 18.731708-3.746341zM288.468293 327.180488c0-113.639024 92.409756-206.04878 204.8-206.048781S699.317073 213.541463 699.317073 327.180488s-92.409756 206.04878-204.8 206.04878-206.04878-92.409756-206.04878-206.04878zM962.809756 779.239024h-111.141463v-111.141463c0-7.492683-4.995122-12.487805-12.487805-12.487805s-12.487805 4.995122-12.487805 12.487805v111.141463h-111.141463c-7.492683 0-12.487805 4.995122-12.487805 12.487805s4.995122 12.487805 12.487805 12.487805h111.141463v111.141464c0 7.492683 4.995122 12.487805 12.487805 12.487804s12.487805-4.995122 12.487805-12.487804v-111.141464h111.141463c7.492683 0 12.487805-4.995122 12.487805-12.487805s-6.243902-12.487805-12.487805-12.487805z\" fill=\"#25232E\" p-id=\"5379\"></path></svg>\n");
            // The email field is always rendered. Required only produces the field's own message,
            // so LoginOK and SendVerificationCode check UserName again before using it.
            __builder.OpenComponent<MTextField<string>>(1);
            __builder.AddComponentParameter(2, "Label", "邮箱账号");
            __builder.AddComponentParameter(3, "Required", RuntimeHelpers.TypeCheck(true));
            __builder.AddComponentParameter(4, "RequiredMessage", "邮箱账号不能为空");
            __builder.AddComponentParameter(5, "Autofocus", true);
            __builder.AddComponentParameter(6, "Dense", true);
            __builder.AddComponentParameter(7, "Class", "mt-5");
            // Value supplies the current text, ValueChanged writes typed text back into UserName
            // and triggers a re-render, and ValueExpression identifies the bound property for form
            // validation. The other text fields follow the same pattern.
            __builder.AddComponentParameter(8, "Value", RuntimeHelpers.TypeCheck(UserName));
            __builder.AddComponentParameter(9, "ValueChanged", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => UserName = __value, UserName))));
            __builder.AddComponentParameter(10, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<string>>>(() => UserName));
            __builder.CloseComponent();
            // The display-name field appears for every FuncType except 1. LoginOK demands a value
            // only when FuncType is 0, so with 2 it may be submitted empty.
            if (FuncType != 1)
            {
                __builder.OpenComponent<MTextField<string>>(11);
                __builder.AddComponentParameter(12, "Label", "用户名");
                __builder.AddComponentParameter(13, "Required", RuntimeHelpers.TypeCheck(true));
                __builder.AddComponentParameter(14, "RequiredMessage", "用户名不能为空");
                __builder.AddComponentParameter(15, "Dense", true);
                __builder.AddComponentParameter(16, "Value", RuntimeHelpers.TypeCheck(DisplayName));
                __builder.AddComponentParameter(17, "ValueChanged", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => DisplayName = __value, DisplayName))));
                __builder.AddComponentParameter(18, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<string>>>(() => DisplayName));
                __builder.CloseComponent();
            }
            // The old-password field appears only for FuncType 2. LoginOK sends its value as
            // info.PASSWORD on the update path, or an empty string if nothing was typed.
            if (FuncType == 2)
            {
                __builder.OpenComponent<MTextField<string>>(19);
                __builder.AddComponentParameter(20, "Label", "旧密码");
                __builder.AddComponentParameter(21, "Required", RuntimeHelpers.TypeCheck(true));
                __builder.AddComponentParameter(22, "RequiredMessage", "密码不能为空");
                __builder.AddComponentParameter(23, "Class", "mt-5");
                __builder.AddComponentParameter(24, "Type", "password");
                __builder.AddComponentParameter(25, "Dense", true);
                __builder.AddComponentParameter(26, "Value", RuntimeHelpers.TypeCheck(OldPassword));
                __builder.AddComponentParameter(27, "ValueChanged", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => OldPassword = __value, OldPassword))));
                __builder.AddComponentParameter(28, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<string>>>(() => OldPassword));
                __builder.CloseComponent();
            }
            // Always shown. On the register path this becomes the account password; on the update
            // path it is passed to UpdateUserInfo as the new password.
            __builder.OpenComponent<MTextField<string>>(29);
            __builder.AddComponentParameter(30, "Label", "密码");
            __builder.AddComponentParameter(31, "Required", RuntimeHelpers.TypeCheck(true));
            __builder.AddComponentParameter(32, "RequiredMessage", "密码不能为空");
            __builder.AddComponentParameter(33, "Class", "mt-5");
            __builder.AddComponentParameter(34, "Type", "password");
            __builder.AddComponentParameter(35, "Dense", true);
            __builder.AddComponentParameter(36, "Value", RuntimeHelpers.TypeCheck(Password));
            __builder.AddComponentParameter(37, "ValueChanged", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => Password = __value, Password))));
            __builder.AddComponentParameter(38, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<string>>>(() => Password));
            __builder.CloseComponent();
            __builder.AddMarkupContent(39, "\n");
            // The confirmation must equal Password exactly, since LoginOK compares the two with
            // ordinal string equality.
            __builder.OpenComponent<MTextField<string>>(40);
            __builder.AddComponentParameter(41, "Label", "确认密码");
            __builder.AddComponentParameter(42, "Required", RuntimeHelpers.TypeCheck(true));
            __builder.AddComponentParameter(43, "RequiredMessage", "密码不能为空");
            __builder.AddComponentParameter(44, "Class", "mt-5");
            __builder.AddComponentParameter(45, "Type", "password");
            __builder.AddComponentParameter(46, "Dense", true);
            __builder.AddComponentParameter(47, "Value", RuntimeHelpers.TypeCheck(CheckPassword));
            __builder.AddComponentParameter(48, "ValueChanged", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => CheckPassword = __value, CheckPassword))));
            __builder.AddComponentParameter(49, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<string>>>(() => CheckPassword));
            __builder.CloseComponent();
            // The code row is hidden for FuncType 2, so in that mode Code stays as it was,
            // normally null, and is sent that way in info.Code.
            if (FuncType != 2)
            {
                __builder.OpenElement(50, "div");
                __builder.AddAttribute(51, "style", "display:flex;align-items:center;justify-content:space-between");
                __builder.OpenComponent<MTextField<string>>(52);
                __builder.AddComponentParameter(53, "Label", "验证码");
                __builder.AddComponentParameter(54, "Required", RuntimeHelpers.TypeCheck(true));
                __builder.AddComponentParameter(55, "RequiredMessage", "验证码不能为空");
                __builder.AddComponentParameter(56, "Dense", true);
                __builder.AddComponentParameter(57, "HideDetails", RuntimeHelpers.TypeCheck(((StringBoolean)(true))));
                __builder.AddComponentParameter(58, "Value", RuntimeHelpers.TypeCheck(Code));
                __builder.AddComponentParameter(59, "ValueChanged", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, RuntimeHelpers.CreateInferredEventCallback(this, __value => Code = __value, Code))));
                __builder.AddComponentParameter(60, "ValueExpression", RuntimeHelpers.TypeCheck<Expression<Func<string>>>(() => Code));
                __builder.CloseComponent();
                __builder.AddMarkupContent(61, "\n        ");
                __builder.OpenComponent<MButton>(62);
                // The send button stays disabled for the whole countdown started in
                // SendVerificationCode, so a second mail cannot be requested until _processing is
                // reset.
                __builder.AddComponentParameter(63, "Disabled", RuntimeHelpers.TypeCheck(_processing));
                // Clicking runs SendVerificationCode, which checks the email itself before any
                // request, so an empty or malformed address never reaches SendMail.
                __builder.AddComponentParameter(64, "OnClick", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, SendVerificationCode)));
                __builder.AddComponentParameter(65, "Color", "primary");
                __builder.AddComponentParameter(66, "Small", true);
                __builder.AddComponentParameter(67, "Style", "height:30px;");
                __builder.AddComponentParameter(68, "Elevation", RuntimeHelpers.TypeCheck(((StringNumber)(0))));
                __builder.AddComponentParameter(69, "Class", "ml-1");
                __builder.AddAttribute(70, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    // During the countdown the caption is a Label showing _processingTime. For
                    // example, five loop passes after the start it shows 55, refreshed by the
                    // InvokeAsync call in the loop.
                    if (_processing)
                    {
                        __builder2.OpenComponent<Label>(71);
                        __builder2.AddComponentParameter(72, "Name", RuntimeHelpers.TypeCheck(_processingTime.ToString()));
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        __builder2.AddMarkupContent(73, "<span>发送验证码</span>");
                    }
                }));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // The checkbox writes its state straight into agreePrivate through a plain
            // EventCallback lambda.
            __builder.OpenComponent<MCheckbox<bool>>(74);
            __builder.AddComponentParameter(75, "Dense", true);
            __builder.AddComponentParameter(76, "HideDetails", (StringBoolean)true);
            __builder.AddComponentParameter(77, "Value", agreePrivate);
            __builder.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<bool>(this, __value => agreePrivate = __value));
            __builder.AddComponentParameter(79, "ValueExpression", (Expression<Func<bool>>)(() => agreePrivate));
            __builder.AddComponentParameter(80, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(81, "<span style=\"font-size:12px\">\n            请您阅读并同意我们的<a href=\"http://app-site.example/protocol\" style=\"color:dodgerblue\">《用户协议》</a>与\n            <a href=\"http://app-site.example/private\" style=\"color:dodgerblue\">《隐私协议》</a>。\n        </span>");
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(82, "\n");
            // The confirm button calls LoginOK for every FuncType; the choice between register and
            // update is made inside LoginOK.
            __builder.OpenComponent<MButton>(83);
            __builder.AddComponentParameter(84, "OnClick", RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, LoginOK)));
            __builder.AddComponentParameter(85, "Elevation", RuntimeHelpers.TypeCheck(((StringNumber)(0))));
            __builder.AddComponentParameter(86, "Class", "mt-2");
            __builder.AddComponentParameter(87, "Style", "width:100%");
            __builder.AddAttribute(88, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(89, "确定");
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Selects the form variant: 0 shows the display name and code rows and registers; 1 hides
        /// the display name; 2 shows the old password and hides the code row. Any value other than
        /// 0 takes the update path in LoginOK.
        /// </summary>
        [Parameter]
        public int FuncType { get; set; }

        /// <summary>
        /// Raised with true only after a successful reply, before the success popup. A failed
        /// submit does not raise it.
        /// </summary>
        [Parameter]
        public EventCallback<bool> CloseEvent { get; set; }

        private string UserName { get; set; }

        private string Password { get; set; }

        private string OldPassword { get; set; }

        private string CheckPassword { get; set; }

        private string DisplayName { get; set; }

        /// <summary>
        /// Holds the latest validation message. LoginOK clears it at its start;
        /// SendVerificationCode only overwrites it on its own failures.
        /// </summary>
        private string Error { get; set; }

        private string Code { get; set; }

        [Inject]
        private IPopupService PopupService { get; set; }

        /// <summary>
        /// Validates the bound fields, calls the matching API and reports the outcome in a popup.
        /// Validation failures return before any request, so an invalid form never reaches the
        /// server.
        /// </summary>
        public async void LoginOK()
        {
            APIHelper apiHelper = new APIHelper();
            // Built from the field values as they are at the time of the click, before validation.
            // Its PASSWORD is replaced later on the update path.
            WMSysUser info = new WMSysUser
            {
                PK_ID = Global.PrimaryKey,
                DISPLAY_NAME = DisplayName,
                USER_NAME = UserName,
                PASSWORD = Password,
                Code = Code
            };
            // Cleared first so a message left from an earlier attempt cannot block this one.
            Error = "";
            // Checks run top to bottom and only the first failure is kept. For example, an empty
            // email combined with mismatched passwords reports only the email error.
            if (string.IsNullOrEmpty(UserName))
            {
                Error = "邮箱账号不能为空";
            }
            else if (!Regex.IsMatch(UserName, "^[A-Za-z0-9\\u4e00-\\u9fa5]+@[a-zA-Z0-9_-]+(\\.[a-zA-Z0-9_-]+)+$"))
            {
                Error = "邮箱格式不正确";
            }
            else if (string.IsNullOrEmpty(Password))
            {
                Error = "密码不能为空";
            }
            else if (string.IsNullOrEmpty(DisplayName) && FuncType == 0)
            {
                Error = "展示名不能为空";
            }
            else if (Password != CheckPassword)
            {
                Error = "密码不一致";
            }
            else if (Password.Length < 9)
            {
                // Requires at least 9 characters: "12345678" is rejected and "123456789" passes.
                // The length is checked after equality, so a mismatch is reported first.
                Error = "密码过短";
            }
            else if (!agreePrivate)
            {
                Error = "请勾选隐私协议";
            }

            // Any message set above stops the submit after showing it as an error popup.
            if (!string.IsNullOrEmpty(Error))
            {
                Common.ShowMsg(PopupService, Error, AlertTypes.Error);
                return;
            }

            API<WMSysUser> response;
            // FuncType 0 registers with info as built; every other value updates the existing
            // account.
            if (FuncType == 0)
            {
                response = await apiHelper.Register(info);
            }
            else
            {
                // On update, PASSWORD carries the old password while the new one travels as a
                // separate argument.
                info.PASSWORD = OldPassword ?? "";
                response = await apiHelper.UpdateUserInfo(info, Password);
            }

            string message = "";
            AlertTypes severity = AlertTypes.Success;
            // Success needs all three: a non-null response, success equal to true, and non-null
            // data. Anything else falls through to the error branch.
            if (response != null && response.success == true && response.data != null)
            {
                // The whole current-user object is replaced with values from the reply. IMG is set
                // to an empty string rather than copied.
                Global.CurrentUser = new WMLoginChildModel
                {
                    ID = response.data.ID,
                    IMG = "",
                    DISPLAY_NAME = response.data.DISPLAY_NAME,
                    USER_NAME = response.data.USER_NAME,
                    EXPIRE_DATE = response.data.EXPIRE_DATE,
                    COINS = response.data.COINS
                };
                message = ((FuncType == 0) ? "注册并登录成功" : "修改成功");
                severity = AlertTypes.Success;
                // HasDelegate skips the call when the parent bound no handler. The call is
                // awaited, so the parent reacts before this component re-renders and shows its
                // popup.
                if (CloseEvent.HasDelegate)
                {
                    await CloseEvent.InvokeAsync(true);
                }

                StateHasChanged();
            }
            else
            {
                severity = AlertTypes.Error;
                // Uses the server's message content when present; otherwise it falls back to a
                // fixed failure text, for example when the response itself is null.
                message = response?.message?.content ?? "注册失败";
            }

            Common.ShowMsg(PopupService, message, severity);
        }

        /// <summary>
        /// Checks the email, requests a code and then counts down 60 seconds before the button can
        /// be used again. Its checks mirror the first two in LoginOK but do not clear Error first.
        /// </summary>
        private async void SendVerificationCode()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                Error = "邮箱不能为空";
                Common.ShowMsg(PopupService, Error, AlertTypes.Error);
                return;
            }

            if (!Regex.IsMatch(UserName, "^[A-Za-z0-9\\u4e00-\\u9fa5]+@[a-zA-Z0-9_-]+(\\.[a-zA-Z0-9_-]+)+$"))
            {
                Error = "邮箱格式不正确";
                Common.ShowMsg(PopupService, Error, AlertTypes.Error);
                return;
            }

            // Set before the mail is requested, so the next render disables the button at once
            // and a second click sends no second mail. A failed send leaves the button usable.
            _processing = true;
            _processingTime = 60;
            API<string> response = await new APIHelper().SendMail(UserName);
            // A null reply or any success value other than true re-enables the button at once and
            // skips the countdown.
            if (response == null || response.success != true)
            {
                _processing = false;
                // Shows the server's message, or an empty error popup when the reply carries none.
                Common.ShowMsg(PopupService, response?.message?.content ?? "", AlertTypes.Error);
                return;
            }

            Common.ShowMsg(PopupService, "发送成功", AlertTypes.Success);
            // Each pass lowers the count, sleeps one second on a pool thread, then queues a
            // re-render through InvokeAsync because the loop runs off the renderer's context.
            // Starting from 60 this takes about 60 seconds and ends at 0.
            await Task.Run(delegate
            {
                while (_processingTime > 0)
                {
                    _processingTime--;
                    Thread.Sleep(1000);
                    InvokeAsync(StateHasChanged);
                }

                // Re-enables sending once the count reaches 0 and shows an informational hint
                // about where the mail may have gone.
                _processing = false;
                Common.ShowMsg(PopupService, "收不到验证码？查看邮件是否被拦截或进入垃圾箱。", AlertTypes.Info);
            });
            // Re-renders after the countdown so the button shows its normal caption and becomes
            // clickable again.
            StateHasChanged();
        }

        /// <summary>
        /// Carries a Show flag together with a FuncType value of the same form as this component's
        /// FuncType parameter.
        /// </summary>
        public class SignUpParameter
        {
            public bool Show { get; set; }

            public int FuncType { get; set; }
        }
    }
}

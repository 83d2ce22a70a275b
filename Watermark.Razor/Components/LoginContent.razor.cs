/*
 * Code-behind for a login form. LoginOK needs both fields to be filled, then calls
 * APIHelper.LoginIn. On success it stores the user in Global, saves the user name with
 * helper.GetMD5 of the password, and invokes CloseEvent with true. In both outcomes a popup shows
 * the result. The sign-up and forgot-password actions push a page on phones and pads, and on other
 * devices they open an in-place dialog, choosing the mode with 0 or 1.
 */
using Masa.Blazor;
using Masa.Blazor.Presets;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Razor.Components
{
    public partial class LoginContent : ComponentBase
    {
        [Parameter]
        public EventCallback<bool> CloseEvent { get; set; }

        private string UserName { get; set; }
        private string Password { get; set; }

        [Parameter]
        public bool ShowHeader { get; set; } = true;

        /// <summary>
        /// State for the in-place sign-up dialog, shared by both open methods. They set FuncType
        /// and Show and then re-render.
        /// </summary>
        private SignUpContent.SignUpParameter showSignUp = new SignUpContent.SignUpParameter();

        [Inject]
        PageStackNavController NavController { get; set; }
        [Inject]
        private IPopupService PopupService { get; set; }

        public async void LoginOK()
        {
            // If either field is null or empty, the method returns without calling the API and
            // without showing any message.
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
            {
                return;
            }
            APIHelper helper = new APIHelper();
            var result = await helper.LoginIn(UserName, Password, false);
            string message = "";
            AlertTypes severity = AlertTypes.Success;
            if (result.success)
            {
                Global.CurrentUser = Global.SetUserInfo(result.data.data);
                message = "登录成功";
                severity = AlertTypes.Success;
                await Global.WriteAccount2LocalAsync(UserName, helper.GetMD5(Password));
                // CloseEvent fires only after a successful login. An EventCallback that the parent
                // has not bound completes without doing anything.
                await CloseEvent.InvokeAsync(true);
                StateHasChanged();
            }
            else
            {
                severity = AlertTypes.Error;
                // result.message.content is used first. If message or its content is null, the
                // text falls back to result.data.Message.
                message = result.message?.content ?? result.data.Message;
            }
            Common.ShowMsg(PopupService, message, severity);
            StateHasChanged();
        }
        private void OpenSignUpDialog()
        {
            if (Global.DeviceType == DeviceType.Phone || Global.DeviceType == DeviceType.Pad)
            {
                NavController.Push("/signup/0", false);
            }
            else
            {
                // FuncType 0 here and 1 in OpenForgotSignUpDialog separate the two flows, the same
                // way the /signup/0 and /signup/1 routes do.
                showSignUp.FuncType = 0;
                showSignUp.Show = true;
                StateHasChanged();
            }
        }
        private void OpenForgotSignUpDialog()
        {
            if (Global.DeviceType == DeviceType.Phone || Global.DeviceType == DeviceType.Pad)
            {
                NavController.Push("/signup/1", false);
            }
            else
            {
                showSignUp.FuncType = 1;
                showSignUp.Show = true;
                StateHasChanged();
            }
        }
    }
}

using Masa.Blazor;
using Masa.Blazor.Presets;
using Masa.Blazor.Presets.PageStacks.WellKnown;
using Microsoft.AspNetCore.Components;
using Watermark.Razor.Components.Layout;
using Watermark.Razor.Controls;
using Watermark.Razor.Models;
using Watermark.Razor.Tools.Loaders;
using Watermark.Shared.Extensions;
using Watermark.Shared.Models;
using Watermark.Shared.Models.Entities;
using System.Collections.Concurrent;
using System.Text.Json;
using Watermark.Razor.Extensions;
using Watermark.Razor.Services;

namespace Watermark.Razor.BlazorPages
{
    [Layout(typeof(MainLayout))]
    [Route("/preview/{names}/{templateId}")]
    public partial class PreviewPage : PStackPageBase
    {
        bool SrcLoading = false;

        bool openSave = false;

        bool openFontsDialog = false;
        bool openLogoDialog = false;


        /// <summary>
        /// ConcurrentDictionary allows adds and reads from several threads at once, whereas
        /// RadioBase64 below is a plain Dictionary and does not.
        /// </summary>
        ConcurrentDictionary<string, string> ImagesBase64 = new();

        #region 控件设置
        bool _expanded = false;
        bool showSetting = false;
        #endregion

        #region 单选

        bool showRadio = false;

        /// <summary>
        /// Null means no text is selected. Code that reads this must check for null first.
        /// </summary>
        WMText selectedText = null;

        /// <summary>
        /// Null means no logo is selected.
        /// </summary>
        WMLogo selectedLogo = null;

        List<string> radioes = new();

        Dictionary<string, string> RadioBase64 = new();
        #endregion

        #region 容器操作
        bool showControlSetting = false;

        WMContainer SelectedContainer = null;

        int ContainerLevel = 0;
        IWMControl SelectedControl = null;

        #endregion

        #region 画布操作
        bool showCanvas = false;

        /// <summary>
        /// Stays null until a template canvas is assigned, so every reader must check for null.
        /// </summary>
        WMCanvas? CurrentTemplateCanvas;

        #endregion

        int selectedIndex = 0;
    }
}

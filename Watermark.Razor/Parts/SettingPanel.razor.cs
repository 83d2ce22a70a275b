using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Watermark.Razor.Parts;

public partial class SettingPanel
{
    /// <summary>
    /// 自定义内容
    /// </summary>
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    /// <summary>
    /// 事件回调
    /// </summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    /// <summary>
    /// 面板名称
    /// </summary>
    [Parameter]
    public string Text { get; set; }

    /// <summary>
    /// 图标
    /// </summary>
    [Parameter]
    public string Icon { get; set; }

    /// <summary>
    /// 开关
    /// </summary>
    [Parameter]
    public bool ShowSwitch { get; set; }

    /// <summary>
    /// 开关值
    /// </summary>
    [Parameter]
    public bool Value { get; set; }

    /// <summary>
    /// 开关值改变回调
    /// </summary>
    [Parameter]
    public EventCallback<bool> ValueChanged { get; set; }
}

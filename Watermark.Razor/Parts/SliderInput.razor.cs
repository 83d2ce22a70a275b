using Masa.Blazor;
using Microsoft.AspNetCore.Components;

namespace Watermark.Razor.Parts;

public partial class SliderInput<TValue> : ComponentBase where TValue : struct, IComparable<TValue>
{
    /// <summary>
    /// 绑定的值
    /// </summary>
    [Parameter]
    public TValue Value { get; set; }
    /// <summary>
    /// 标题
    /// </summary>
    [Parameter]
    public string Name { get; set; }

    /// <summary>
    /// 步长
    /// </summary>
    [Parameter]
    public TValue Step { get; set; }

    /// <summary>
    /// 单位
    /// </summary>
    [Parameter]
    public string Unit { get; set; } = "%";

    /// <summary>
    /// 绑定值更改时触发
    /// </summary>
    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }
    
    /// <summary>
    /// Never assigned here, so every Label in this component keeps the larger 0.95rem size.
    /// </summary>
    private bool small;
}

/*
 * Enumerations shared across the app: device and page kinds for visit statistics, canvas kinds,
 * layout alignment and stacking, and star-trail blend modes.
 */
namespace Watermark.Shared.Enums
{
    /// <summary>
    /// 设备类型
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// APIHelper.PageVisitRecord sends these names as text, so renaming a member changes what
        /// the server records.
        /// </summary>
        Mobile,
        Desktop,
        IOS,
        Android,
        Mac,
        Phone,
        Pad,
        PC,
        Web
    }

    /// <summary>
    /// 画布类型；别名数值相同，比较时相等
    /// </summary>
    public enum CanvasType
    {
        Standard = 0,
        /// <summary>
        /// Single and Simple share Standard's value, so ToString on that value may give any of the
        /// three names; compare values, not names.
        /// </summary>
        Single = Standard,
        Simple = Standard,
        Puzzle = 1,
        Split = Puzzle,
        BasedOnLogo = 2
    }

    /// <summary>
    /// 页面（访问统计）
    /// </summary>
    public enum ProgramPage
    {
        /// <summary>
        /// Also sent by name in PageVisitRecord.
        /// </summary>
        Preview,
        DesignPage,
        Templates,
        Market
    }

    /// <summary>
    /// 容器内组件竖直对齐
    /// </summary>
    public enum VerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>
    /// 容器内组件水平对齐
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// 堆叠方向
    /// </summary>
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// 容器依靠方向
    /// </summary>
    public enum ContainerAlignment
    {
        Top,
        Bottom,
        Left,
        Right
    }

    /// <summary>
    /// 星轨合成模式
    /// </summary>
    public enum StarTrailBlendMode
    {
        Lighten,
        Additive,
        Screen,
        Average,
        Max
    }
}

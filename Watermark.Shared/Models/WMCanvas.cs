/*
 * Defines the editable template model that the designer edits, Global reads and writes as JSON,
 * and WatermarkHelper renders. A WMCanvas owns containers, and each container holds controls:
 * text, logo, line or a nested container. Small settings objects describe margins, borders,
 * shadows and frames. Most setters go through WMNotify.Set, so edits raise PropertyChanged, which
 * Global.Subscribe hooks recursively. The Children, Exif and Controls setters assign directly and
 * raise nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Watermark.Shared.Enums;

namespace Watermark.Shared.Models
{
    /// <summary>
    /// 可编辑模型的基类：属性变化时发出 PropertyChanged
    /// </summary>
    public abstract class WMNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            // Equal values are skipped, so bindings see no event for a no-op assignment. The
            // settings classes do not override Equals, so assigning a different instance notifies
            // even when its contents are identical.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            // name comes from CallerMemberName, so inside a property setter it is that property's
            // name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// A GUID in "N" format: 32 upper-cased hex digits without hyphens, used as the default ID
        /// of canvases and controls.
        /// </summary>
        internal static string NewID() => Guid.NewGuid().ToString("N").ToUpper();
    }

    /// <summary>
    /// 容器中的组件：文字、Logo、分割线、子容器
    /// </summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
    [JsonDerivedType(typeof(WMText), "text")]
    [JsonDerivedType(typeof(WMLogo), "logo")]
    [JsonDerivedType(typeof(WMLine), "line")]
    [JsonDerivedType(typeof(WMContainer), "container")]
    public interface IWMControl
    {
        /// <summary>
        /// The "$type" values text, logo, line and container declared on this interface let a
        /// List&lt;IWMControl&gt; round-trip through JSON with its concrete classes.
        /// </summary>
        string ID { get; set; }
        string Name { get; set; }
        /// <summary>边距，单位 %</summary>
        WMThickness Margin { get; set; }
        /// <summary>组件占容器比例，单位 %</summary>
        double Percent { get; set; }
    }

    /// <summary>
    /// 组件的公共属性
    /// </summary>
    public abstract class WMControl : WMNotify, IWMControl
    {
        public string ID { get; set => Set(ref field, value); } = NewID();
        public string Name { get; set => Set(ref field, value); }
        /// <summary>
        /// Zero means the control gets an even share of the space left over by the controls with a
        /// positive Percent, as DrawContainer computes.
        /// </summary>
        public double Percent { get; set => Set(ref field, value); }
        /// <summary>
        /// Null is replaced with a fresh WMThickness, so the renderer reads Margin without a null
        /// check.
        /// </summary>
        public WMThickness Margin { get; set => Set(ref field, value ?? new()); } = new();
    }

    public class WMThickness : WMNotify
    {
        /// <summary>
        /// As a Margin, each side is a percentage of the rendered output's short side, for both
        /// containers and controls. As the canvas BorderThickness, it is a percentage of the
        /// photo's short side.
        /// </summary>
        public double Top { get; set => Set(ref field, value); }
        public double Bottom { get; set => Set(ref field, value); }
        public double Left { get; set => Set(ref field, value); }
        public double Right { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// 边框等宽
    /// </summary>
    public class WMBorderSameWidth : WMNotify
    {
        /// <summary>
        /// Each checked side takes the widest of the checked sides' widths. For example, with Left
        /// 2 and Top 5 both checked, both become 5% of the photo's short side.
        /// </summary>
        public bool Top { get; set => Set(ref field, value); }
        public bool Bottom { get; set => Set(ref field, value); }
        public bool Left { get; set => Set(ref field, value); }
        public bool Right { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// 基本图片属性
    /// </summary>
    public class WMImage : WMNotify
    {
        /// <summary>
        /// In the renderer, Show only decides whether the template's default.jpg stands in when the
        /// canvas has no Path.
        /// </summary>
        public bool Show { get; set => Set(ref field, value); }
        public bool EnableShadow { get; set => Set(ref field, value); }
        public string ShadowColor { get; set => Set(ref field, value); }
        /// <summary>
        /// ShadowRange, CornerRadius and GaussianDeep scale by the output's short side over 1000,
        /// so CornerRadius 20 on a 6000x4000 output draws an 80 px radius.
        /// </summary>
        public int ShadowRange { get; set => Set(ref field, value); }
        public bool EnableRadius { get; set => Set(ref field, value); }
        public int CornerRadius { get; set => Set(ref field, value); }
        public bool EnableGaussianBlur { get; set => Set(ref field, value); }
        public int GaussianDeep { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// 画幅属性
    /// </summary>
    public class WMFrame : WMImage
    {
        /// <summary>
        /// Enables the outer frame: the bordered photo is centred on a larger output with ratio
        /// LengthWidthRatio and padded by BorderPadding percent of its short side. When
        /// BeforeBkTransparent is also set, the inner background and blur are skipped so the
        /// frame's background shows behind the photo.
        /// </summary>
        public bool Enabled { get; set => Set(ref field, value); }
        /// <summary>内边距，单位 %</summary>
        public int BorderPadding { get; set => Set(ref field, value); }
        /// <summary>原背景透明</summary>
        public bool BeforeBkTransparent { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// 容器属性
    /// </summary>
    public class WMContainerProperties : WMNotify
    {
        /// <summary>固定图片：不放入用户照片</summary>
        public bool FixImage { get; set => Set(ref field, value); }
        public bool EnableShadow { get; set => Set(ref field, value); }
        public string ShadowColor { get; set => Set(ref field, value); }
        public int ShadowRange { get; set => Set(ref field, value); }
        public bool EnableRadius { get; set => Set(ref field, value); }
        public int CornerRadius { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// 水印模板（画布）
    /// </summary>
    public class WMCanvas : WMNotify
    {
        public string ID { get; set => Set(ref field, value); } = NewID();
        public string Name { get; set => Set(ref field, value); }
        public int Version { get; set => Set(ref field, value); }
        public CanvasType CanvasType { get; set => Set(ref field, value); }
        /// <summary>正在渲染的照片全路径；为空时使用模板的 default.jpg</summary>
        public string Path { get; set => Set(ref field, value); }
        /// <summary>
        /// Parsed with SKColor.TryParse. An empty or unparsable value fills with transparent, so
        /// the white that Render clears to shows instead.
        /// </summary>
        public string BackgroundColor { get; set => Set(ref field, value); }
        /// <summary>
        /// Read only when the frame is enabled, as "width:height" such as "16:9". Any other value
        /// keeps the padded content's own ratio.
        /// </summary>
        public string LengthWidthRatio { get; set => Set(ref field, value); }
        /// <summary>
        /// CustomWidth and CustomHeight size the output of non-Single canvas types. A value of zero
        /// or less falls back to 6000 and 4000.
        /// </summary>
        public int CustomWidth { get; set => Set(ref field, value); }
        public int CustomHeight { get; set => Set(ref field, value); }
        /// <summary>元数据，键为画布或容器 ID</summary>
        public Dictionary<string, Dictionary<string, string>> Exif { get; set => field = value ?? new(); } = new();
        /// <summary>
        /// Assigned without Set, so replacing the list raises no PropertyChanged; only the
        /// containers inside are observed after Global.Subscribe.
        /// </summary>
        public List<WMContainer> Children { get; set => field = value ?? new(); } = new();
        public WMImage ImageProperties { get; set => Set(ref field, value ?? new()); } = new();
        public WMFrame FrameProperties { get; set => Set(ref field, value ?? new()); } = new();
        public WMThickness BorderThickness { get; set => Set(ref field, value ?? new()); } = new();
        public WMBorderSameWidth BorderSameWidth { get; set => Set(ref field, value ?? new()); } = new();
    }

    /// <summary>
    /// 容器
    /// </summary>
    public class WMContainer : WMControl
    {
        /// <summary>
        /// Disabled containers are skipped entirely when drawing, together with all their controls.
        /// </summary>
        public bool Enabled { get; set => Set(ref field, value); } = true;
        /// <summary>容器图片：模板目录内的文件名，或照片全路径</summary>
        public string Path { get; set => Set(ref field, value); }
        public string BackgroundColor { get; set => Set(ref field, value); }
        /// <summary>旋转角度</summary>
        public double Angle { get; set => Set(ref field, value); }
        /// <summary>
        /// These align the stacked controls as one block and each control's content within its
        /// slot. On each axis, any value other than Left/Right or Top/Bottom centres.
        /// </summary>
        public HorizontalAlignment HorizontalAlignment { get; set => Set(ref field, value); }
        public VerticalAlignment VerticalAlignment { get; set => Set(ref field, value); }
        public Orientation Orientation { get; set => Set(ref field, value); }
        /// <summary>
        /// Left and Right set x, Top sets y, and every other value docks to the bottom. The other
        /// axis stays centred between the margins.
        /// </summary>
        public ContainerAlignment ContainerAlignment { get; set => Set(ref field, value); }
        /// <summary>
        /// Zero means the full output height minus the top and bottom margins; for a nested
        /// container, zero fills its slot.
        /// </summary>
        public double HeightPercent { get; set => Set(ref field, value); }
        /// <summary>宽，0 为自动计算</summary>
        public double WidthPercent { get; set => Set(ref field, value); }
        public WMContainerProperties ContainerProperties { get; set => Set(ref field, value ?? new()); } = new();
        /// <summary>
        /// List order is the order in which controls are stacked and drawn along Orientation.
        /// </summary>
        public List<IWMControl> Controls { get; set => field = value ?? new(); } = new();
    }

    /// <summary>
    /// 文字
    /// </summary>
    public class WMText : WMControl
    {
        public string FontFamily { get; set => Set(ref field, value); }
        /// <summary>
        /// Zero or less uses 60% of the slot height. Otherwise the size is px scaled by the
        /// output's short side over 1000, and it is shrunk further if the text would overflow its
        /// slot.
        /// </summary>
        public double FontSize { get; set => Set(ref field, value); }
        public string FontColor { get; set => Set(ref field, value); }
        public bool IsBold { get; set => Set(ref field, value); }
        public bool IsItalic { get; set => Set(ref field, value); }
        public bool EnableBorder { get; set => Set(ref field, value); }
        /// <summary>
        /// BorderPadding, BorderWidth and BorderRadius take effect only with EnableBorder, and use
        /// the same per-1000 scale.
        /// </summary>
        public double BorderPadding { get; set => Set(ref field, value); }
        public double BorderWidth { get; set => Set(ref field, value); }
        public double BorderRadius { get; set => Set(ref field, value); }
        public string BorderColor { get; set => Set(ref field, value); }
        /// <summary>元数据来源：容器 ID 或画布 ID</summary>
        public string BindedContainerId { get; set => Set(ref field, value); }
        /// <summary>
        /// Unlike Children and Controls, this list's setter goes through Set and raises
        /// PropertyChanged.
        /// </summary>
        public List<WMExif> Exifs { get; set => Set(ref field, value ?? new()); } = new();
    }

    /// <summary>
    /// 文字中的一项元数据：Prefix + 元数据[Value] + Suffix
    /// </summary>
    public class WMExif : WMNotify
    {
        /// <summary>
        /// Items are joined by single spaces. For example, Prefix "f/", Value "FNumber" and
        /// metadata FNumber "2.8" give "f/2.8", and a missing key leaves only Prefix and Suffix.
        /// </summary>
        public string Prefix { get; set => Set(ref field, value); }
        /// <summary>元数据键，如 Model、FNumber</summary>
        public string Value { get; set => Set(ref field, value); }
        public string Suffix { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// Logo
    /// </summary>
    public class WMLogo : WMControl
    {
        /// <summary>Logo 文件名（模板目录或 Logo 库）</summary>
        public string Path { get; set => Set(ref field, value); }
        /// <summary>白底转透明像素</summary>
        public bool White2Transparent { get; set => Set(ref field, value); }
        /// <summary>自动识别品牌图标</summary>
        public bool AutoSetLogo { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// 分割线
    /// </summary>
    public class WMLine : WMControl
    {
        public string Color { get; set => Set(ref field, value); }
        /// <summary>
        /// Horizontal draws a line across the slot's vertical middle; any other value draws a
        /// vertical line through its horizontal middle.
        /// </summary>
        public Orientation Orientation { get; set => Set(ref field, value); }
        /// <summary>粗细，px</summary>
        public double Thickness { get; set => Set(ref field, value); }
    }

    /// <summary>
    /// 字体样式
    /// </summary>
    public class WMFontStyle : WMNotify
    {
        public bool Enabled { get; set => Set(ref field, value); }
        public bool IsItalic { get; set => Set(ref field, value); }
        public bool IsBold { get; set => Set(ref field, value); }
        public string FontColor { get; set => Set(ref field, value); }
        public string FontFamily { get; set => Set(ref field, value); }
    }
}

/*
 * Defines plain data classes for server responses, users, market and local templates, photo list
 * entries and designer callbacks. Several setters turn null into an empty string or list, so JSON
 * that omits those fields or sets them to null still leaves values that can be enumerated or
 * concatenated.
 */
using Watermark.Shared.Enums;

namespace Watermark.Shared.Models
{
    /// <summary>
    /// 接口返回：{"success":..,"data":..,"message":{"content":..}}
    /// </summary>
    public class API<T>
    {
        /// <summary>
        /// The lower-case property names match the envelope's JSON field names exactly.
        /// </summary>
        public bool success { get; set; }
        public T data { get; set; }
        public APIMessage message { get; set; }
    }

    public class APIMessage
    {
        public string content { get; set; }
    }

    /// <summary>
    /// 登录返回的数据
    /// </summary>
    public class WMLoginModel
    {
        public WMLoginChildModel data { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// 当前登录用户；ID 为空表示未登录
    /// </summary>
    public class WMLoginChildModel
    {
        /// <summary>
        /// Defaults to empty rather than null, so the logged-out check can compare against an empty
        /// string.
        /// </summary>
        public string ID { get; set; } = "";
        public string IMG { get; set; }
        public string DISPLAY_NAME { get; set; }
        public string USER_NAME { get; set; }
        public int COINS { get; set; }
        /// <summary>
        /// When EXPIRE_DATE is null, the lifted comparison in IsVIP is false, so a user without an
        /// expiry date is never VIP.
        /// </summary>
        public DateTime? EXPIRE_DATE { get; set; }
        /// <summary>会员：到期时间晚于现在</summary>
        public bool IsVIP => EXPIRE_DATE > DateTime.Now;
    }

    /// <summary>
    /// 注册、修改用户信息的参数和返回
    /// </summary>
    public class WMSysUser
    {
        public string PK_ID { get; set; }
        public string ID { get; set; }
        public string DISPLAY_NAME { get; set; }
        public string USER_NAME { get; set; }
        public string PASSWORD { get; set; }
        public string Code { get; set; }
        public int COINS { get; set; }
        public DateTime? EXPIRE_DATE { get; set; }
    }

    /// <summary>
    /// 模板市场、我的上传、收藏中的模板
    /// </summary>
    public class WMZipedTemplate
    {
        public string WatermarkId { get; set; }
        /// <summary>
        /// For local templates this is filled from the folder's config.json, and WatermarkId is the
        /// folder name.
        /// </summary>
        public WMCanvas WMCanvas { get; set; }
        public CanvasType CanvasType { get; set; }
        public string Src { get; set; }
        public string Name { get; set; }
        public string Desc { get; set => field = value ?? ""; } = "";
        public bool Visible { get; set; }
        public bool Recommend { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public string UserId { get; set; }
        public string UserDisplayName { get; set => field = value ?? ""; } = "";
        /// <summary>
        /// Assigning null stores a new empty list, so Tags can be enumerated without a null check.
        /// </summary>
        public List<string> Tags { get; set => field = value ?? new(); } = new();
        public int DownloadTimes { get; set; }
    }

    /// <summary>
    /// 预览、导出列表中的一张照片
    /// </summary>
    public class WMTemplateList
    {
        public string ID { get; set; }
        public string Path { get; set; }
        public WMCanvas Canvas { get; set; }
        public string Src { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// 设计器由宿主提供的回调
    /// </summary>
    public class WMDesignFunc
    {
        public WMCanvas CurrentCanvas { get; set; }
        public Func<WMLogo, Task> SelectLogo { get; set; }
        /// <summary>把 container.Path 设为所选文件的全路径；取消时留空</summary>
        public Func<WMContainer, Task> SelectContainer { get; set; }
        public Func<Task<string>> SelectDefaultImageEvt { get; set; }
        public Action<Action> HotKeyEvt { get; set; }
        /// <summary>导入字体，参数为画布 ID</summary>
        public Func<string, Task> ImportFontEvt { get; set; }
    }
}

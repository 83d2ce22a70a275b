/*
 * Forwards Show and Hide calls to any attached handlers, and raises nothing when none are
 * attached. WMainLoading is a plain holder for the overlay's flag, value and messages.
 */
namespace Watermark.Shared.Models
{
    /// <summary>
    /// 全局加载提示：页面调用 Show/Hide，布局订阅事件显示遮罩
    /// </summary>
    public class LoadingService
    {
        public event Action<int, string[]> OnShow;
        public event Action OnHide;

        /// <summary>
        /// A null messages array is passed on as an empty one, so handlers need not check for null.
        /// </summary>
        public void Show(int value, params string[] messages) => OnShow?.Invoke(value, messages ?? []);

        public void Hide() => OnHide?.Invoke();
    }

    /// <summary>
    /// 加载遮罩的状态
    /// </summary>
    public class WMainLoading
    {
        public bool Show { get; set; }
        public int Value { get; set; }
        public string[] Messages { get; set; } = Array.Empty<string>();
    }
}

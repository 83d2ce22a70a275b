/*
 * Declares what each host platform must supply to the shared code: a payment call, re-login,
 * update checking and installing with progress callbacks, haptics, setting a colour from a hex
 * string, setting text, picking and saving images, and designer callbacks per canvas ID.
 */
namespace Watermark.Shared.Models
{
    /// <summary>
    /// 宿主（手机、桌面）提供的功能
    /// </summary>
    public interface IClientInstance
    {
        Task<API<string>> AliPays(decimal cost, string tradeName);
        /// <summary>用本地保存的账号重新登录；失败时不抛异常</summary>
        Task ReLogin();
        Task<bool> CheckUpdate(string appName);
        string GetVersion();
        string UpdateMessage { get; }
        string UpdateVersion { get; }
        Task Update(Action<long, long> progress);
        void Haptic();
        void SetColor(string hex);
        Task SetTextAsync(string text);
        /// <summary>选择一张图片，返回本地路径；取消时返回 null</summary>
        Task<string> PickAsync();
        void Save(byte[] image, string fileName);
        Task<WMDesignFunc> GetWMDesignFunc(string cid);
    }
}

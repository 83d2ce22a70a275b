/*
 * Builds the MAUI app for Android. It first records the device type and the app data directory in
 * Global, then registers the Blazor WebView and the shared services through AddWatermarkServices.
 * After the container is built, it starts one background login with the saved account.
 */
using MudBlazor.Services;
using Watermark.Shared.Models;

namespace Watermark.Andorid
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            Global.DeviceType = Watermark.Shared.Enums.DeviceType.Android;
            // Root is set before Build, so services and the login below see the app data
            // directory.
            Global.AppPath.Root = FileSystem.AppDataDirectory;

            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();
            builder.Services.AddMauiBlazorWebView();
            builder.Services.AddWatermarkServices();

            var app = builder.Build();
            // 启动时用保存的账号重新登录一次
            _ = app.Services.CreateScope().ServiceProvider.GetRequiredService<IClientInstance>().ReLogin();
            return app;
        }

        /// <summary>
        /// 页面注入的服务；本机的替身宿主也调用它。一个 Blazor 作用域内（布局和页面）共用一个实例。
        /// </summary>
        public static IServiceCollection AddWatermarkServices(this IServiceCollection services)
        {
            services.AddMasaBlazor();
            services.AddMudServices();
            services.AddScoped<APIHelper>();
            services.AddScoped<LoadingService>();
            services.AddScoped<IWMWatermarkHelper, WatermarkHelper>();
            services.AddScoped<WMDesignFunc>();
            // Scoped, so a page and its layout within one Blazor scope share the same
            // ClientInstance and its update state.
            services.AddScoped<IClientInstance, ClientInstance>();
            return services;
        }
    }
}

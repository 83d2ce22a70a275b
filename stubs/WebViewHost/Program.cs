// Stand-in for the phone's web view: serves the app's own wwwroot and its Razor UI (interactive server
// render mode) to a browser on this machine, with the device stand-in for IClientInstance.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Watermark.Shared.Models;
using WebViewHost;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:5100");
// _content/MudBlazor, _content/Masa.Blazor and _framework also when not run as Development
builder.WebHost.UseStaticWebAssets();
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

// as on the phone (MauiProgram.CreateMauiApp); the folders stay under WATERMARK_HOME
Global.DeviceType = Watermark.Shared.Enums.DeviceType.Android;
builder.Services.AddRazorComponents().AddInteractiveServerComponents(o => o.DetailedErrors = true);
Watermark.Andorid.MauiProgram.AddWatermarkServices(builder.Services);
builder.Services.RemoveAll<IClientInstance>();
builder.Services.AddScoped<IClientInstance, DeviceClient>();

var app = builder.Build();
string Folder(string key) => typeof(DeviceClient).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Folder("AppWwwroot")) });
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(Watermark.Razor.Main).Assembly);
// as the phone's start does: the stored account signs in again once
_ = app.Services.CreateScope().ServiceProvider.GetRequiredService<IClientInstance>().ReLogin();
app.Run();

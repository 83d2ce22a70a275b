// Stand-in for the package's AddMauiBlazorWebView (package not served here). The real one registers the web
// view's own services (JS runtime, navigation); without a web view there are none to add.
namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            return services;
        }
    }
}

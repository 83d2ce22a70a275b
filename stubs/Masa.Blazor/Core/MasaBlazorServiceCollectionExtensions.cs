// Stands in for Masa.Blazor: registers its services.
using Masa.Blazor;
using Masa.Blazor.Presets;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MasaBlazorServiceCollectionExtensions
    {
        /// <summary>
        /// Registers only two services, far fewer than Masa.Blazor's AddMasaBlazor registers.
        /// </summary>
        public static IServiceCollection AddMasaBlazor(this IServiceCollection services)
        {
            services.AddScoped<IPopupService, MasaPopupService>();
            services.AddScoped<PageStackNavController>();
            return services;
        }
    }
}

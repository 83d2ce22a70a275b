/*
 * Checks that the app's service registrations cover what its components ask for. Reflection walks
 * every IComponent type in the assembly of Watermark.Razor.Main and each type's base chain, and
 * gathers the types of all properties marked [Inject]. The collection from AddWatermarkServices
 * also gets scoped NavigationManager and IJSRuntime classes and logging, and is built with scope
 * and build-time validation. Every gathered type must then resolve inside one scope.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Watermark.Andorid;
using Watermark.Shared.Models;

namespace Watermark.Tests
{
    public class AppServicesTests
    {
        // The web view (or the web host) brings these itself, with logging.
        class Nav : NavigationManager
        {
            public Nav() => Initialize("http://127.0.0.1/", "http://127.0.0.1/");
        }

        class JS : IJSRuntime
        {
            /// <summary>
            /// Every interop call returns a default ValueTask, so any JS result reads as
            /// default(T).
            /// </summary>
            public ValueTask<T> InvokeAsync<T>(string identifier, object[] args) => default;
            public ValueTask<T> InvokeAsync<T>(string identifier, CancellationToken token, object[] args) => default;
        }

        /// <summary>
        /// Yields t, then its base type, and so on up to object. DeclaredOnly below reads each
        /// level's own properties, so inherited [Inject] properties are found, private ones
        /// included.
        /// </summary>
        static IEnumerable<Type> BaseTypes(Type t)
        {
            for (; t != null; t = t.BaseType) yield return t;
        }

        [Fact]
        public void AddWatermarkServices_resolves_every_service_a_page_injects()
        {
            var injected = typeof(Watermark.Razor.Main).Assembly.GetTypes()
                .Where(t => typeof(IComponent).IsAssignableFrom(t))
                .SelectMany(BaseTypes)
                .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(p => p.IsDefined(typeof(InjectAttribute)))
                .Select(p => p.PropertyType).Distinct().ToList();

            var services = new ServiceCollection().AddWatermarkServices();
            services.AddScoped<NavigationManager, Nav>();
            services.AddScoped<IJSRuntime, JS>();
            services.AddLogging();
            using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
            using var scope = provider.CreateScope();

            Assert.Contains(typeof(IClientInstance), injected);
            Assert.All(injected, t => Assert.NotNull(scope.ServiceProvider.GetService(t)));
            // The layout and the pages share one loading service.
            Assert.Same(scope.ServiceProvider.GetService<LoadingService>(), scope.ServiceProvider.GetService<LoadingService>());
        }
    }
}

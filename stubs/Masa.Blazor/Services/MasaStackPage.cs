// Stands in for Masa.Blazor: finds the page component for a pushed address by its [Route].
using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace Masa.Blazor.Presets
{
    internal class MasaStackPage
    {
        public MasaStackPage(string relativeUri)
        {
            RelativeUri = relativeUri;
            var path = relativeUri.Split('?', '#')[0].Trim('/');
            var segments = path.Length == 0 ? Array.Empty<string>() : path.Split('/');
            // The first route that matches wins, in assembly and type order, so "/items/new" may
            // go to a page routed "/items/{id}"; the Blazor router instead prefers literal
            // segments over parameters.
            foreach (var type in PageTypes())
            {
                foreach (var route in type.GetCustomAttributes<RouteAttribute>())
                {
                    var parameters = Match(route.Template, segments);
                    if (parameters != null)
                    {
                        PageType = type;
                        Parameters = parameters;
                        return;
                    }
                }
            }
        }

        public string RelativeUri { get; }

        /// <summary>Null when no page has a matching route.</summary>
        public Type PageType { get; }

        public Dictionary<string, object> Parameters { get; }

        /// <summary>Literal segments match case-insensitively; "{name}" takes a segment, "{name:int}" an int.</summary>
        private static Dictionary<string, object> Match(string template, string[] segments)
        {
            var parts = template.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != segments.Length)
            {
                return null;
            }
            var parameters = new Dictionary<string, object>();
            for (var i = 0; i < parts.Length; i++)
            {
                var value = Uri.UnescapeDataString(segments[i]);
                if (!parts[i].StartsWith('{'))
                {
                    if (!string.Equals(parts[i], value, StringComparison.OrdinalIgnoreCase))
                    {
                        return null;
                    }
                    continue;
                }
                var name = parts[i].Trim('{', '}').Split(':');
                // Only the int constraint is checked here; unlike the Blazor router, other
                // constraints such as guid accept any segment, and optional or catch-all
                // parameters are not understood.
                if (name.Length > 1 && name[1] == "int")
                {
                    if (!int.TryParse(value, out var number))
                    {
                        return null;
                    }
                    parameters[name[0]] = number;
                }
                else
                {
                    parameters[name[0]] = value;
                }
            }
            return parameters;
        }

        private static IEnumerable<Type> PageTypes()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == "Microsoft.AspNetCore.Components"))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var type in types)
                {
                    if (typeof(IComponent).IsAssignableFrom(type) && type.IsDefined(typeof(RouteAttribute)))
                    {
                        yield return type;
                    }
                }
            }
        }
    }
}

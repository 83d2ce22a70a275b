// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.RootComponent (package not served here).
namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class RootComponent
    {
        public string Selector { get; set; }

        public Type ComponentType { get; set; }
    }
}

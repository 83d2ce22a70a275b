// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView (package not served here).
// There is no web view on plain net10.0, so nothing renders here and nothing raises BlazorWebViewInitialized;
// the app's UI runs on this machine through stubs/WebViewHost.
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components.WebView;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        public string HostPage { get; set; }

        public ObservableCollection<RootComponent> RootComponents { get; } = new();

#pragma warning disable CS0067
        public event EventHandler<BlazorWebViewInitializedEventArgs> BlazorWebViewInitialized;
#pragma warning restore CS0067
    }
}

// Stand-in for Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs (package not served here).
namespace Microsoft.AspNetCore.Components.WebView
{
    public class BlazorWebViewInitializedEventArgs : EventArgs
    {
    }
}

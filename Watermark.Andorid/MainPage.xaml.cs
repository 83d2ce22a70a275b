/*
 * Page code-behind that builds its markup-declared layout on construction and leaves the
 * BlazorWebView initialization handler empty.
 */
namespace Watermark.Andorid
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Creates the markup's controls; named elements stay unset until this runs.
            InitializeComponent();
        }
 
        private void blazorWebView_BlazorWebViewInitialized(object sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs e)
        {
        }
    }
}

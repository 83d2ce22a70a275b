/*
 * Creates the app's single window, with MainPage as its root page.
 */
namespace Watermark.Andorid
{
    public partial class App : Application
    {
        protected override Window CreateWindow(IActivationState activationState)
        {
            return new Window(new MainPage());
        }
    }
}

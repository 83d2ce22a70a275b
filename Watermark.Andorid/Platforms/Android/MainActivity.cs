/*
 * Declares the launcher activity that hosts the MAUI app; the listed configuration changes are
 * handled without recreating the activity.
 */
using Android.App;
using Android.Content.PM;

namespace Watermark.Andorid
{
    [Activity(Theme = "@style/Maui.MainTheme.NoActionBar", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
    }
}

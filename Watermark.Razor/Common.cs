/*
 * Shows a short message as a snackbar, either through MudBlazor's ISnackbar or through
 * Masa.Blazor's popup service, with the third overload adding a named action that carries the
 * given callback.
 */
using MudBlazor;


namespace Watermark.Razor;

public static class Common {
    public static void ShowMsg(ISnackbar snackbar, string message, Severity severity) {
        // The position is set on the service's shared configuration, not on this one message, so
        // it also applies to later snackbars from the same service.
        snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
        snackbar?.Add(message, severity,
            config => { config.ShowCloseIcon = false; });
    }

    public static void ShowMsg(Masa.Blazor.IPopupService popupService, string message, Masa.Blazor.AlertTypes alertType) {
        popupService.EnqueueSnackbarAsync(message, alertType, false);
    }

    public static void ShowMsg(Masa.Blazor.IPopupService popupService, string message, string actionName, Func<System.Threading.Tasks.Task> func) {
        popupService.EnqueueSnackbarAsync(new Masa.Blazor.Presets.SnackbarOptions(message, actionName, func));
    }
}

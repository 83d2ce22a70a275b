using Microsoft.AspNetCore.Components;

namespace Watermark.Razor.Components;
public partial class SavePanel
{
    [Parameter]
    public EventCallback ExportEvent { get; set; }

    private async Task Export()
    {
        // Without this check, a panel with no handler bound does nothing.
        if (ExportEvent.HasDelegate)
        {
            // Awaited, so a failed export reaches the caller instead of being lost.
            await ExportEvent.InvokeAsync();
        }
    }
}

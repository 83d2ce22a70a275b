using Microsoft.AspNetCore.Components;

namespace Watermark.Razor.Components;
public partial class SavePanel
{
    [Parameter]
    public EventCallback ExportEvent { get; set; }

    private void Export()
    {
        // Without this check, a panel with no handler bound does nothing.
        if (ExportEvent.HasDelegate)
        {
            // The returned task isn't awaited, so Export returns before the host finishes
            // exporting.
            ExportEvent.InvokeAsync();
        }
    }
}

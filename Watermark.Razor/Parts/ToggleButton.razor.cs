/*
 * Blazor toggle button parameters: Open with OpenChanged allows two-way binding, and the on and
 * off colors default to "#1976d2" and red.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Masa.Blazor;

namespace Watermark.Razor.Parts;

public partial class ToggleButton
{
    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public bool Open { get; set; }

    [Parameter]
    public string On { get; set; }

    [Parameter]
    public string Off { get; set; }

    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    [Parameter]
    public string OnColor { get; set; } = "#1976d2";

    [Parameter]
    public string OffColor { get; set; } = "red";

    /// <summary>
    /// StringNumber takes a number or string; 0 converts implicitly.
    /// </summary>
    [Parameter]
    public StringNumber Elevation { get; set; } = 0;
}

/*
 * Blazor label part parameters: caller-set class, style and name, with Small defaulting to true
 * and a nullable Bold starting false.
 */
using Microsoft.AspNetCore.Components;

namespace Watermark.Razor.Parts;

public partial class Label
{
    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string Style { get; set; }

    [Parameter]
    public string Name { get; set; }

    [Parameter]
    public bool Small { get; set; } = true;

    [Parameter]
    public bool? Bold { get; set; } = false;
}

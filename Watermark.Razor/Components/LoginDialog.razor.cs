/*
 * Code-behind for a login dialog whose only setting is ShowHeader, which defaults to true.
 */
using Microsoft.AspNetCore.Components;
using Watermark.Shared.Enums;

namespace Watermark.Razor.Components
{
    public partial class LoginDialog : ComponentBase
    {
        [Parameter]
        public bool ShowHeader { get; set; } = true;
    }
}

// Stands in for Masa.Blazor: base classes and small types of its presets.
using Microsoft.AspNetCore.Components;

namespace Masa.Blazor.Presets
{
    /// <summary>Base of the pages shown in the page stack.</summary>
    public class PStackPageBase : ComponentBase
    {
    }

    /// <summary>A coloured tag chip of PBlockText.</summary>
    public class BlockTextTag
    {
        public BlockTextTag(string text, string color, string textColor)
        {
            Text = text;
            Color = color;
            TextColor = textColor;
        }

        public string Text { get; }
        public string Color { get; }
        public string TextColor { get; }
    }
}

namespace Masa.Blazor.Popup.Components
{
    /// <summary>Base of a popup: shown while Visible; ClosePopupAsync hides it.</summary>
    public class PopupComponentBase : ComponentBase
    {
        [Parameter]
        public bool Visible { get; set; } = true;

        public async Task ClosePopupAsync()
        {
            Visible = false;
            await InvokeAsync(StateHasChanged);
        }
    }
}

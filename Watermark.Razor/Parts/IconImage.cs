/*
 * Outputs a fixed inline SVG as raw markup with no parameters or state, so every render yields the
 * same element.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Watermark.Razor.Parts
{
    public class IconImage : ComponentBase
    {
        /// <summary>
        /// The 1024-unit viewBox is drawn at 128 by 128 pixels, much larger than the 20- and
        /// 22-pixel SVGs beside it. There is a single path with one fill color.
        /// </summary>
        private const string Svg =
            @"<svg t=""1705281144913"" class=""icon"" viewBox=""0 0 1024 1024"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg"" p-id=""3271"" width=""128"" height=""128"">" +
            @"<path d=""M256 298.666667a85.333333 85.333333 0 1 1 85.333333 85.333333 85.333333 85.333333 0 0 1-85.333333-85.333333z m674.133333 415.146666l-256-341.333333a32.426667 32.426667 0 0 0-51.2 0l-170.666666 220.586667a21.333333 21.333333 0 0 1-33.28 0l-93.44-113.493334a32 32 0 0 0-49.92 0l-181.333334 234.24a42.666667 42.666667 0 0 0-8.96 26.026667v38.826667a32.426667 32.426667 0 0 0 32 32h789.333334a32.426667 32.426667 0 0 0 32-32v-39.253334a42.666667 42.666667 0 0 0-8.533334-25.6z"" p-id=""3272"" fill=""#e9e9e9""></path>" +
            @"</svg>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Svg);
        }
    }
}

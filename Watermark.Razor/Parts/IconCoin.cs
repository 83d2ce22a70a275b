/*
 * Outputs a fixed inline SVG with no parameters or state, so every render produces identical
 * markup. The string is added as raw markup, so the browser parses it as SVG rather than showing
 * it as escaped text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Watermark.Razor.Parts
{
    public class IconCoin : ComponentBase
    {
        /// <summary>
        /// The viewBox is 1024 units square, and the width and height attributes scale it to 20 by
        /// 20 pixels. Two of the three paths share one fill color and the third uses another.
        /// </summary>
        private const string Svg =
            @"<svg t=""1713968662524"" class=""icon"" viewBox=""0 0 1024 1024"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg"" p-id=""3570"" width=""20"" height=""20"">" +
            @"<path d=""M509.155556 772.266667A273.066667 273.066667 0 1 1 782.222222 499.2a273.066667 273.066667 0 0 1-273.066666 273.066667z m0-500.622223a227.555556 227.555556 0 1 0 227.555555 227.555556 227.555556 227.555556 0 0 0-227.555555-227.555556z"" fill=""#4D4D4D"" p-id=""3571""></path>" +
            @"<path d=""M509.155556 696.888889a196.266667 196.266667 0 1 1 196.266666-196.266667A196.266667 196.266667 0 0 1 509.155556 696.888889z m0-376.888889a182.044444 182.044444 0 1 0 182.044444 180.622222 180.622222 180.622222 0 0 0-182.044444-180.622222z"" fill=""#4D4D4D"" p-id=""3572""></path>" +
            @"<path d=""M573.155556 536.177778h-48.355556v-19.911111h48.355556a18.488889 18.488889 0 1 0 0-36.977778h-28.444445l36.977778-44.088889a18.488889 18.488889 0 1 0-28.444445-25.6l-46.933333 55.466667-45.511111-55.466667a19.911111 19.911111 0 0 0-27.022222-1.422222 18.488889 18.488889 0 0 0-2.844445 25.6l36.977778 45.511111h-28.444444a18.488889 18.488889 0 0 0 0 36.977778h48.355555v19.911111h-48.355555a18.488889 18.488889 0 0 0-18.488889 19.911111 18.488889 18.488889 0 0 0 18.488889 18.488889h48.355555V611.555556a18.488889 18.488889 0 0 0 18.488889 18.488888 18.488889 18.488889 0 0 0 18.488889-18.488888v-36.977778h48.355556a18.488889 18.488889 0 0 0 18.488888-18.488889 18.488889 18.488889 0 0 0-18.488888-19.911111z"" fill=""#FBAE17"" p-id=""3573""></path>" +
            @"</svg>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Because the constant never changes, a re-render finds an identical markup frame and
            // leaves the DOM as it is.
            builder.AddMarkupContent(0, Svg);
        }
    }
}

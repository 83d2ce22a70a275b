/*
 * Outputs a fixed 22-pixel inline SVG as raw markup, with no parameters or state. IconVipExpired
 * uses the same size and path data and differs only in the first path's fill. Swapping one for the
 * other therefore changes a color, not the layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Watermark.Razor.Parts
{
    public class IconVip : ComponentBase
    {
        /// <summary>
        /// The viewBox is 1024 units square, and the width and height attributes scale it down to
        /// 22 by 22 pixels.
        /// </summary>
        private const string Svg =
            @"<svg t=""1711290176266"" class=""icon"" viewBox=""0 0 1024 1024"" version=""1.1"" xmlns=""http://www.w3.org/2000/svg"" p-id=""18732"" width=""22"" height=""22"">" +
            @"<path d=""M510.955102 831.738776c-23.510204 0-45.453061-9.926531-61.64898-27.167347L138.971429 468.114286c-28.734694-31.346939-29.779592-79.412245-1.567347-111.804082l117.55102-135.314286c15.673469-18.285714 38.661224-28.734694 63.216327-28.734694H705.306122c24.032653 0 47.020408 10.44898 62.693878 28.734694l118.073469 135.314286c28.212245 32.391837 27.689796 80.457143-1.567347 111.804082L572.081633 804.571429c-15.673469 17.240816-38.138776 27.167347-61.126531 27.167347z"" fill=""#F2CB51"" p-id=""18733""></path>" +
            @"<path d=""M506.77551 642.612245c-5.22449 0-10.971429-2.089796-15.15102-6.269388l-203.755102-208.979592c-7.836735-8.359184-7.836735-21.420408 0.522449-29.779592 8.359184-7.836735 21.420408-7.836735 29.779592 0.522449l189.12653 193.828572 199.053061-194.351021c8.359184-7.836735 21.420408-7.836735 29.779592 0.522449 7.836735 8.359184 7.836735 21.420408-0.522449 29.779592l-214.204081 208.979592c-4.179592 3.657143-9.404082 5.746939-14.628572 5.746939z"" fill=""#FFF7E1"" p-id=""18734""></path>" +
            @"</svg>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, Svg);
        }
    }
}

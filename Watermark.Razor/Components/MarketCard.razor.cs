/*
 * Code-behind for a Blazor card component that takes its image source, name, canvas, child content
 * and a string-to-int map from the parent, and passes a download request with an id back to the
 * parent through DownloadEvt.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Masa.Blazor;
using Masa.Blazor.Presets;
using Watermark.Shared.Models;
using Microsoft.AspNetCore.Components.Web;

namespace Watermark.Razor.Components
{
    public partial class MarketCard
    {
        [Parameter]
        public string Src { get; set; }

        [Parameter]
        public string Name { get; set; }

        [Parameter]
        public WMCanvas canvas { get; set; }

        [Parameter]
        public EventCallback<string> DownloadEvt { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Starts as an empty dictionary when the parent supplies none.
        /// </summary>
        [Parameter]
        public Dictionary<string, int> Versions { get; set; } = new Dictionary<string, int>();

        private void Download(string id)
        {
            // With no handler bound by the parent, the request is silently dropped.
            if(DownloadEvt.HasDelegate)
            {
                DownloadEvt.InvokeAsync(id);
            }
        }
    }
}

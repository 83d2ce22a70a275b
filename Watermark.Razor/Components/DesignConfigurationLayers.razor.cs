using Watermark.Shared.Models;
using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;

namespace Watermark.Razor.Components;

public partial class DesignConfigurationLayers : ComponentBase
{
}

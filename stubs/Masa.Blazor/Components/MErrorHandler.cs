// Stands in for Masa.Blazor: an error boundary around the page stack.
using Microsoft.AspNetCore.Components.Web;

namespace Masa.Blazor
{
    public class MErrorHandler : ErrorBoundary
    {
    }
}

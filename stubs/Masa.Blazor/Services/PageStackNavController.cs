// Stands in for Masa.Blazor: the page stack's navigation controller.
using System.Text.RegularExpressions;
using Masa.Blazor.Presets.PageStack.NavController;
using Microsoft.AspNetCore.Components;

namespace Masa.Blazor.Presets
{
    /// <summary>
    /// Tab pages (routes matching PPageStack's TabbedPatterns) are shown by the router in place;
    /// Push shows any other page as a layer on top of them, without changing the address, so the
    /// tab page underneath keeps its state. Pop removes the top layer.
    /// </summary>
    public class PageStackNavController
    {
        private readonly NavigationManager _navigation;

        public PageStackNavController(NavigationManager navigation)
        {
            _navigation = navigation;
        }

        internal List<MasaStackPage> Pages { get; } = new();

        internal IEnumerable<string> TabbedPatterns { get; set; } = Array.Empty<string>();

        /// <summary>Raised when the pages change; PPageStack re-renders.</summary>
        internal event Action Changed;

        /// <summary>Raised when a page is popped, with the address it was pushed with.</summary>
        public event EventHandler<PageStackPageClosedEventArgs> PageClosed;

        public event EventHandler<PageStackPopEventArgs> StackPop;

        /// <summary>flag: every caller passes false; it changes nothing here.</summary>
        public void Push(string relativeUri, bool flag = false)
        {
            if (TabbedPatterns.Any(p => Regex.IsMatch(relativeUri, p)))
            {
                Replace(relativeUri);
                return;
            }
            Pages.Add(new MasaStackPage(relativeUri));
            Changed?.Invoke();
        }

        /// <summary>Closes the top page; with no page pushed, goes back to the first tab "/".</summary>
        public void Pop(object state = null)
        {
            string uri;
            if (Pages.Count > 0)
            {
                uri = Pages[^1].RelativeUri;
                Pages.RemoveAt(Pages.Count - 1);
                Changed?.Invoke();
            }
            else
            {
                uri = "/" + _navigation.ToBaseRelativePath(_navigation.Uri);
                _navigation.NavigateTo(_navigation.BaseUri);
            }
            StackPop?.Invoke(this, new PageStackPopEventArgs());
            PageClosed?.Invoke(this, new PageStackPageClosedEventArgs(uri));
        }

        /// <summary>Goes to a tab page: closes every pushed page and navigates.</summary>
        public void Replace(string relativeUri)
        {
            Pages.Clear();
            Changed?.Invoke();
            _navigation.NavigateTo(relativeUri.TrimStart('/'));
        }
    }
}

namespace Masa.Blazor.Presets.PageStack.NavController
{
    public class PageStackPageClosedEventArgs : EventArgs
    {
        public PageStackPageClosedEventArgs(string relativeUri)
        {
            RelativeUri = relativeUri;
        }

        public string RelativeUri { get; }
    }

    public class PageStackPopEventArgs : EventArgs
    {
    }
}

namespace Masa.Blazor.Presets.PageStacks.WellKnown
{
    /// <summary>Only here so the namespace exists (PreviewPage imports it).</summary>
    public static class WellKnownPageStacks
    {
    }
}

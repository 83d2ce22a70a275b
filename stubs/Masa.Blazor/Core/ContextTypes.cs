// Stands in for Masa.Blazor: the contexts MMenu and MToggle give their content.
namespace Masa.Blazor
{
    public class MMenuActivatorContext
    {
        public MMenuActivatorContext(IDictionary<string, object> attrs)
        {
            Attrs = attrs;
        }

        /// <summary>Splat onto the activator button: holds its onclick.</summary>
        public IDictionary<string, object> Attrs { get; }
    }

    public class MToggleContext<TValue>
    {
        public MToggleContext(TValue data, Func<Task> toggle)
        {
            Data = data;
            Toggle = toggle;
        }

        public TValue Data { get; }

        public Func<Task> Toggle { get; }
    }
}

/*
 * Delays an async action until calls stop for a given time. Each InvokeAsync starts its own wait
 * and cancels the previous one, so only the last call of a burst runs the action.
 */
namespace Watermark.Shared.Models
{
    /// <summary>
    /// 防抖：每次调用重新计时，静止 milliseconds 后只执行一次
    /// </summary>
    public class Debouncer
    {
        private readonly Func<Task> action;
        private readonly int milliseconds;
        private CancellationTokenSource cts;

        public Debouncer(Func<Task> action, int milliseconds)
        {
            this.action = action;
            this.milliseconds = milliseconds;
        }

        public async Task InvokeAsync()
        {
            var current = new CancellationTokenSource();
            // The atomic swap means overlapping calls each cancel exactly the source they
            // replaced.
            Interlocked.Exchange(ref cts, current)?.Cancel();
            try
            {
                await Task.Delay(milliseconds, current.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            await action();
        }
    }
}

// Stands in for Masa.Blazor: snackbars and confirm dialogs, shown by the outermost MApp.
using Masa.Blazor.Presets;

namespace Masa.Blazor
{
    public interface IPopupService
    {
        Task EnqueueSnackbarAsync(string content, AlertTypes type, bool closeable);

        Task EnqueueSnackbarAsync(SnackbarOptions options);

        /// <summary>Shows a dialog with 取消/确定; true for 确定, false for 取消 or a click outside.</summary>
        Task<bool?> ConfirmAsync(string title, string content, AlertTypes type);
    }

    internal class MasaSnackbar
    {
        public string Content;
        public AlertTypes Type;
        public SnackbarOptions Options;
    }

    internal class MasaConfirm
    {
        public string Title;
        public string Content;
        public AlertTypes Type;
        public TaskCompletionSource<bool?> Answer = new();
    }

    internal class MasaPopupService : IPopupService
    {
        /// <summary>How long a snackbar stays.</summary>
        private const int SnackbarMilliseconds = 3000;

        public List<MasaSnackbar> Snackbars { get; } = new();
        public List<MasaConfirm> Confirms { get; } = new();

        /// <summary>Raised when a snackbar or dialog comes or goes; MApp re-renders.</summary>
        public event Action Changed;

        /// <summary>
        /// closeable is ignored in this stub, so no close button is shown, while in Masa.Blazor it
        /// adds one; here each snackbar only closes itself after SnackbarMilliseconds.
        /// </summary>
        public Task EnqueueSnackbarAsync(string content, AlertTypes type, bool closeable)
            => Show(new MasaSnackbar { Content = content, Type = type });

        public Task EnqueueSnackbarAsync(SnackbarOptions options)
            => Show(new MasaSnackbar { Content = options.Content, Type = AlertTypes.Info, Options = options });

        public Task<bool?> ConfirmAsync(string title, string content, AlertTypes type)
        {
            var confirm = new MasaConfirm { Title = title, Content = content, Type = type };
            Confirms.Add(confirm);
            Changed?.Invoke();
            return confirm.Answer.Task;
        }

        public void Answer(MasaConfirm confirm, bool answer)
        {
            Confirms.Remove(confirm);
            Changed?.Invoke();
            confirm.Answer.TrySetResult(answer);
        }

        public void Close(MasaSnackbar snackbar)
        {
            if (Snackbars.Remove(snackbar))
            {
                Changed?.Invoke();
            }
        }

        private async Task Show(MasaSnackbar snackbar)
        {
            Snackbars.Add(snackbar);
            Changed?.Invoke();
            await Task.Delay(SnackbarMilliseconds);
            Close(snackbar);
        }
    }
}

namespace Masa.Blazor.Presets
{
    public class SnackbarOptions
    {
        public SnackbarOptions(string content, string actionText, Func<Task> onAction)
        {
            Content = content;
            ActionText = actionText;
            OnAction = onAction;
        }

        public string Content { get; }
        public string ActionText { get; }
        public Func<Task> OnAction { get; }
    }
}

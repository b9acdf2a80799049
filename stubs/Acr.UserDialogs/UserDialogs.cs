// Stand-in for Acr.UserDialogs: dialogs and loading go to the host through the hooks.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class AlertConfig
    {
        public string Message { get; set; }
        public string OkText { get; set; }
        public string Title { get; set; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        // Hook: (title, message, ok, cancel or null for an alert) => answer; none: false.
        public static Func<string, string, string, string, Task<bool>> Ask { get; set; }

        // Hook: the loading title when shown, null when hidden.
        public static Action<string> Loading { get; set; }

        public Task AlertAsync(string message, string title = null, string okText = null) => Show(title, message, okText ?? "OK", null);

        public void Alert(AlertConfig config) => Show(config.Title, config.Message, config.OkText ?? "OK", null);

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
            Show(title, message, okText ?? "OK", cancelText ?? "Cancel");

        public void ShowLoading(string title = null) => Loading?.Invoke(title ?? "");

        public void HideLoading() => Loading?.Invoke(null);

        static Task<bool> Show(string title, string message, string ok, string cancel) => Ask?.Invoke(title, message, ok, cancel) ?? Task.FromResult(false);
    }
}

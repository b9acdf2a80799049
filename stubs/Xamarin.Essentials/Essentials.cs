// Stand-in for Xamarin.Essentials: requests go to the host through Platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Values = System.Collections.Generic.Dictionary<string, System.Text.Json.JsonElement>;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Browser, Email, Share and Clipboard requests, as text.
        public static event Action<string> Requested;

        // Asks for a permission by name; true grants it. None attached: denied.
        public static Func<string, Task<bool>> AskPermission { get; set; }

        internal static Task Request(string text)
        {
            Requested?.Invoke(text);
            return Task.CompletedTask;
        }
    }

    public static class Preferences
    {
        /// <summary>
        /// Values are kept as JSON in this file, unlike Xamarin.Essentials, which uses the
        /// platform's own settings store.
        /// </summary>
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Preferences.json");

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value);

        static Values Load(string path) => File.Exists(path) ? JsonSerializer.Deserialize<Values>(File.ReadAllText(path)) : new();

        [MethodImpl(MethodImplOptions.Synchronized)]
        static T Read<T>(string key, T defaultValue) => Load(FilePath).TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;

        [MethodImpl(MethodImplOptions.Synchronized)]
        static void Write<T>(string key, T value)
        {
            var path = FilePath;
            var values = Load(path);
            values[key] = JsonSerializer.SerializeToElement(value);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }

    public static class VersionTracking
    {
        static Assembly app;

        static Version AppVersion => (app ?? Assembly.GetEntryAssembly()).GetName().Version;

        public static string CurrentVersion => AppVersion.ToString(3);
        public static string CurrentBuild => AppVersion.Revision.ToString();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Track() => app = Assembly.GetCallingAssembly();
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        /// <summary>
        /// Nothing is opened: the URI only goes to the Requested event, where Xamarin.Essentials
        /// launches a browser.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => Platform.Request("Browser: " + uri);
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri.AbsoluteUri, launchMode);
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage m) => Platform.Request($"Email: to={string.Join(", ", m.To)}; subject={m.Subject}; body={m.Body}");
    }

    public class ShareTextRequest
    {
        public string Uri { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request) => Platform.Request($"Share: {request.Title} {request.Uri}");
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text) => Platform.Request("Clipboard: " + text);
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    // Grants are remembered across starts, as a phone does; a refusal is asked again next time.
    public static class Permissions
    {
        static string GrantedPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Permissions.txt");

        public abstract class BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        /// <summary>
        /// Anything not recorded as granted is reported as Unknown, so after a refusal this stub
        /// never reports Denied, unlike Xamarin.Essentials.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission =>
            Task.FromResult(File.Exists(GrantedPath) && File.ReadAllLines(GrantedPath).Contains(typeof(T).Name) ? PermissionStatus.Granted : PermissionStatus.Unknown);

        public static async Task<PermissionStatus> RequestAsync<T>() where T : BasePermission
        {
            if (!(Platform.AskPermission is { } ask && await ask(typeof(T).Name)))
                return PermissionStatus.Denied;
            Directory.CreateDirectory(Path.GetDirectoryName(GrantedPath));
            File.AppendAllLines(GrantedPath, new[] { typeof(T).Name });
            return PermissionStatus.Granted;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}

// The text host that plays the phone for App: a UI thread, the stand-in server, the page shown as text, commands from the console.
using FFImageLoading.Forms;
using GalleryApp;
using GalleryLib.Models;
using GalleryLib.Services;
using GoogleCast;
using MarcTron.Plugin.Controls;
using NLog;
using NLog.Targets;
using OpenSeaServer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GalleryHost;

/// <summary>
/// Runs App on the console. Run sets things up, then loops: Settle runs pending UI work, Show
/// prints the page, and Command acts on the typed line. Show and ShowFlyout rebuild usable as they
/// print, so a number typed refers to the "[n]" of the last listing.
/// </summary>
public sealed class Host
{
    const string Help = "Commands: N (tap/select/toggle), N text (type into entry N; N alone clears it), m (flyout), b (back), theme light|dark, q (quit)";
    readonly TextWriter screen = Console.Out;
    readonly UiContext ui = new();
    /// <summary>
    /// Filled from any thread by the hooks and the error handler, and printed by Settle between
    /// pumps.
    /// </summary>
    readonly ConcurrentQueue<string> notes = new();
    /// <summary>
    /// Answer gets the trimmed line typed and returns false to have the same prompt asked again.
    /// </summary>
    readonly ConcurrentQueue<(string Prompt, Func<string, bool> Answer)> questions = new();
    /// <summary>
    /// Lets Settle lay out each page only the first time it becomes the shown page.
    /// </summary>
    readonly HashSet<Page> laidOut = new();
    /// <summary>
    /// Entry n-1 runs for "[n]". The argument is the text typed after the number, or null.
    /// </summary>
    readonly List<Action<string>> usable = new();
    App app;
    /// <summary>
    /// The title from the dialog hook while loading shows, null once hidden; Show prints it above
    /// the page.
    /// </summary>
    string loading;
    /// <summary>
    /// When not null, Emit adds lines here instead of printing them, so WalkJoined can decide how
    /// to lay them out.
    /// </summary>
    List<(int Depth, string Text)> capture;
    /// <summary>
    /// The realized item now being walked, so the inner Walk of that same element does not take the
    /// item branch again.
    /// </summary>
    Element item;

    public static void Main(string[] args)
    {
        var host = new Host();
        // The host was created first, so screen kept stdout; anything else written through Console
        // now goes to stderr and stays out of the transcript.
        Console.SetOut(Console.Error);
        host.Run(args);
    }

    void Run(string[] args)
    {
        Device.RuntimePlatform = "TextHost";
        Device.Idiom = TargetIdiom.Phone;
        // With both set, work posted to the main thread and awaits resumed on this thread go into
        // ui's queue, which only Settle's Pump runs.
        Device.MainThread = ui;
        SynchronizationContext.SetSynchronizationContext(ui);
        // Errors from Do and from pumped work become short notes on screen, with the full
        // exception on stderr.
        ui.Failed = ex =>
        {
            notes.Enqueue($"[Error: {ex.GetBaseException().Message}]");
            Console.Error.WriteLine(ex);
        };

        var server = StandInServer.Start(0);
        string baseUrl = StandInServer.BaseUrl(server);
        OpenSeaService.ApiUrl = baseUrl + "/api/v1/";
        CryptokittiesService.ApiUrl = baseUrl + "/v1/";
        NewsFeed.RSSFeedUrl = baseUrl + "/rss/search?q=opensea+nft";
        // i + 1 < Length makes sure a "--receiver" always has a name after it; ++i consumes that
        // name. For "--receiver TV", i becomes 1, giving Id "receiver-1".
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--receiver")
                DeviceLocator.Receivers.Add(new Receiver { FriendlyName = args[++i], Id = "receiver-" + i });
        }

        // A page alert becomes a queued question, and the alert is completed with the answer in
        // the same thread that answered.
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            AskYesNo(alert.Title, alert.Message, alert.Accept, alert.Cancel).ContinueWith(t => alert.SetResult(t.Result), TaskContinuationOptions.ExecuteSynchronously));
        Acr.UserDialogs.UserDialogs.Ask = AskYesNo;
        Acr.UserDialogs.UserDialogs.Loading = title => loading = title;
        Amporis.Xamarin.Forms.ColorPicker.ColorPickerDialog.Ask = AskColour;
        Xamarin.Essentials.Platform.AskPermission = name => AskYesNo("Permission", $"Allow {name}?", "Allow", "Deny");
        Xamarin.Essentials.Platform.Requested += text => notes.Enqueue($"[{text}]");
        Sender.Loaded += text => notes.Enqueue($"[{text}]");
        Microsoft.AppCenter.Analytics.Analytics.Tracked += name => notes.Enqueue($"[Analytics: {name}]");

        app = new App();
        // Done after App is created; every NLog console target found then writes to stderr, away
        // from the screen.
        foreach (var target in LogManager.Configuration.AllTargets.OfType<ConsoleTarget>())
            target.StdErr = true;
        LogManager.ReconfigExistingLoggers();
        screen.WriteLine($"NFT Gallery in the text host (stand-in server at {baseUrl}). {Help}");
        // Each startup call goes through Do, so a throw becomes a note and the loop still starts.
        Do(() => app.SendStart());
        Do(() => App.CheckAndRequestStorageWritePermission());
        // Set false by commands that already printed their own output (flyout, help), so the next
        // pass does not print the page over it.
        bool show = true;
        while (true)
        {
            Settle();
            if (show)
                Show();
            screen.Write("> ");
            // At end of input ReadLine gives null, which quits like "q".
            string line = Console.In.ReadLine()?.Trim();
            if (line == null || line == "q")
                break;
            show = true;
            Do(() => show = Command(line));
        }
        // StopAsync runs on the thread pool, where no ui context is captured; awaits inside it
        // then cannot post to the queue that nothing pumps any more, and the Wait gives up after 5
        // seconds.
        Task.Run(() => server.StopAsync()).Wait(TimeSpan.FromSeconds(5));
    }

    void Do(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            ui.Failed(ex);
        }
    }

    // Pumps until idle, prints notes, lays out a newly shown page, asks waiting questions.
    void Settle()
    {
        // Loops until a pass finds no new page and no question: laying out a page or answering can
        // post more work, so the loop pumps again first.
        while (true)
        {
            // Pump keeps waiting for a running async handler only while no question is queued, so
            // a question the handler awaits gets asked.
            ui.Pump(() => questions.IsEmpty);
            while (notes.TryDequeue(out var note))
                screen.WriteLine(note);
            var page = app.ShownPage;
            if (page != null && laidOut.Add(page))
            {
                // A fixed 360 by 640 phone screen.
                Do(() => page.Layout(new Rectangle(0, 0, 360, 640)));
                continue;
            }
            if (!questions.TryDequeue(out var question))
                return;
            screen.WriteLine(question.Prompt);
            bool answered = false;
            while (!answered)
            {
                screen.Write("? ");
                // End of input gives an empty answer; AskYesNo takes that as no, or as the single
                // button, and AskColour takes it as cancel.
                string answer = Console.In.ReadLine()?.Trim() ?? "";
                Do(() => answered = question.Answer(answer));
            }
        }
    }

    // One button when yes or no is null: the result then tells whether it was yes.
    Task<bool> AskYesNo(string title, string message, string yes, string no)
    {
        // TrySetResult returns true only the first time, so AskYesNo's answer is always accepted
        // on the first try.
        var result = new TaskCompletionSource<bool>();
        bool one = yes == null || no == null;
        questions.Enqueue(($"? {(title == null ? "" : title + ": ")}{message}\n  {(one ? $"[Enter] {yes ?? no}" : $"[y] {yes}  [n] {no}")}",
            answer => result.TrySetResult(one ? no == null : answer.StartsWith("y", StringComparison.OrdinalIgnoreCase))));
        return result.Task;
    }

    Task<Color?> AskColour(string title, Color now)
    {
        var result = new TaskCompletionSource<Color?>();
        // Colour parts run from 0 to 1 and B scales them to bytes, so the prompt shows the current
        // colour as #AARRGGBB.
        questions.Enqueue(($"? {title} (now #{B(now.A):X2}{B(now.R):X2}{B(now.G):X2}{B(now.B):X2}): type a colour like #FF8800, empty = cancel", answer =>
        {
            try
            {
                // An empty answer cancels with null. A FormatException returns false below, so the
                // prompt is asked again.
                return result.TrySetResult(answer.Length == 0 ? null : Color.FromHex(answer));
            }
            catch (FormatException)
            {
                return false;
            }
        }));
        return result.Task;
    }

    /// <summary>
    /// Returns whether the page should be printed again. Splitting at most once keeps spaces in
    /// typed text: "5 hello world" runs usable[4] with "hello world".
    /// </summary>
    bool Command(string line)
    {
        string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        var shell = app.MainPage as Shell;
        if (parts.Length > 0 && int.TryParse(parts[0], out int n) && n >= 1 && n <= usable.Count)
        {
            // The flyout is closed first, since a number taken from a flyout listing acts on the
            // page behind it.
            if (shell != null)
                shell.FlyoutIsPresented = false;
            usable[n - 1](parts.Length > 1 ? parts[1] : null);
        }
        else if (line == "m" && shell != null)
        {
            ShowFlyout(shell);
            return false;
        }
        else if (line == "b")
        {
            // The Shell's navigation if there is one, else the shown page's. A modal page is
            // popped before the navigation stack. The pop is not awaited; the next Settle pumps
            // it.
            var navigation = shell?.Navigation ?? app.ShownPage.Navigation;
            if (navigation.ModalStack.Count > 0)
                navigation.PopModalAsync();
            else if (navigation.NavigationStack.Count > 1)
                navigation.PopAsync();
            else
                screen.WriteLine("(nothing to go back to)");
        }
        else if (parts.Length == 2 && parts[0] == "theme" && Enum.TryParse<OSAppTheme>(parts[1], true, out var theme))
        {
            app.RequestedTheme = theme;
        }
        else if (line.Length > 0)
        {
            screen.WriteLine(Help);
            return false;
        }
        return true;
    }

    void ShowFlyout(Shell shell)
    {
        shell.FlyoutIsPresented = true;
        // Numbers are reset, so after "m" they refer to the flyout entries.
        usable.Clear();
        screen.WriteLine("----- Flyout -----");
        if (shell.FlyoutHeader is Element header)
            Walk(header, 0);
        foreach (var entry in shell.Items)
        {
            // A menu entry activates its MenuItem. A FlyoutItem shown as multiple items gives one
            // line per section and marks the current one. Any other entry gives one line that
            // selects it.
            if (entry is MenuShellItem menu)
                Number(0, menu.MenuItem.Text, _ => menu.MenuItem.Activate());
            else if (entry is FlyoutItem { FlyoutDisplayOptions: FlyoutDisplayOptions.AsMultipleItems })
            {
                foreach (var section in entry.Items)
                    Number(0, section.Title + (shell.CurrentItem == entry && entry.CurrentItem == section ? " (current)" : ""), _ => shell.CurrentItem = section);
            }
            else
                Number(0, entry.Title, _ => shell.CurrentItem = entry);
        }
    }

    void Show()
    {
        usable.Clear();
        var page = app.ShownPage;
        screen.WriteLine("------------------------------");
        if (loading != null)
            screen.WriteLine($"[Loading: {loading}]");
        screen.WriteLine($"== {page.Title ?? page.GetType().Name} =={Colours(page)}");
        // ToList runs the Select at once, so toolbar items take the lowest numbers before the
        // children are walked.
        var tools = page.ToolbarItems.Select(tool =>
        {
            usable.Add(_ => tool.Activate());
            return $"[{usable.Count}] {tool.Text}{Off(tool.IsEnabled)}";
        }).ToList();
        if (tools.Count > 0)
            screen.WriteLine("Toolbar: " + string.Join("  ", tools));
        foreach (var child in page.LogicalChildren.ToList())
            Walk(child, 0);
    }

    /// <summary>
    /// Maps a colour part from 0..1 to 0..255; 0.5 gives 127.5, which Math.Round takes to the even
    /// 128.
    /// </summary>
    static int B(double v) => (int)Math.Round(v * 255);

    /// <summary>
    /// Leaves out alpha, unlike the AskColour prompt.
    /// </summary>
    static string Hex(Color colour) => $"#{B(colour.R):X2}{B(colour.G):X2}{B(colour.B):X2}";

    // The Shell's bar when the page is in the Shell, and the page's background: its own, else the first view's down from its content.
    static string Colours(Page page)
    {
        var colours = new List<string>();
        Element up = page;
        // Goes up the Parent chain until a Shell or the top.
        while (up != null && up is not Shell)
            up = up.Parent;
        if (up is Shell shell)
            colours.Add("bar " + Hex(shell.BackgroundColor));
        // All lists the page before its descendants, so the page's own background wins; otherwise
        // the first descendant in depth-first order whose alpha is above zero is used.
        if (All(page).OfType<VisualElement>().FirstOrDefault(v => v.BackgroundColor.A > 0) is VisualElement background)
            colours.Add("background " + Hex(background.BackgroundColor));
        return colours.Count > 0 ? $"  [{string.Join(", ", colours)}]" : "";
    }

    /// <summary>
    /// Pre-order: the element, then each child's subtree in turn.
    /// </summary>
    static IEnumerable<Element> All(Element element) => element.LogicalChildren.SelectMany(All).Prepend(element);

    static string Off(bool enabled) => enabled ? "" : " (disabled)";

    /// <summary>
    /// The number printed is the 1-based position of the action just added to usable.
    /// </summary>
    void Number(int depth, string text, Action<string> action)
    {
        usable.Add(action);
        Emit(depth, $"[{usable.Count}] {text}");
    }

    void Emit(int depth, string text)
    {
        if (capture != null)
            capture.Add((depth, text));
        else
            screen.WriteLine(new string(' ', depth * 2) + text);
    }

    // At most "most" flat lines go on one line after the head.
    void WalkJoined(string head, IEnumerable<Element> elements, int depth, int most)
    {
        // The outer capture is saved and restored, so nested calls each collect their own lines,
        // and numbers given while capturing stay valid.
        var outer = capture;
        capture = new List<(int, string)>();
        foreach (var element in elements.ToList())
            Walk(element, 0);
        var lines = capture;
        capture = outer;
        // A row of two flat lines "Price" and "[3] <Buy>" becomes "Price  [3] <Buy>". Too many
        // lines, or any nested line, print one per line under the head, one level deeper.
        if (lines.Count <= most && lines.All(l => l.Depth == 0) && (head != null || lines.Count > 0))
        {
            Emit(depth, string.Join("  ", lines.Select(l => l.Text).Prepend(head).Where(t => t != null)));
            return;
        }
        if (head != null)
            Emit(depth++, head);
        lines.ForEach(l => Emit(depth + l.Depth, l.Text));
    }

    void Walk(Element element, int depth)
    {
        // Menu items are listed in the toolbar. An invisible view is skipped along with everything
        // under it.
        if (element is MenuItem || element is VisualElement { IsVisible: false })
            return;
        if (element != item && element.Parent is ItemsView owner && owner.RealizedItems.Contains(element))
        {
            string head = null;
            // In a selectable list each item gets a number that selects it, shown as (*) when
            // selected and ( ) when not; single mode compares SelectedItem with the item's binding
            // context, multiple mode checks SelectedItems.
            if (owner is SelectableItemsView items && items.SelectionMode != SelectionMode.None)
            {
                object context = element.BindingContext;
                bool selected = items.SelectionMode == SelectionMode.Single ? Equals(items.SelectedItem, context) : items.SelectedItems.Contains(context);
                usable.Add(_ => Select(items, context));
                head = $"[{usable.Count}] {(selected ? "(*)" : "( )")}";
            }
            item = element;
            // The item's lines are joined onto one line when there are at most 12 and none is
            // nested.
            WalkJoined(head, new[] { element }, depth, 12);
            item = null;
            return;
        }
        (string Text, Action<string> Act) shown = element switch
        {
            Label label => (Clip(label.Text), null),
            Button button => ($"<{button.Text}>{Off(button.IsEnabled)}", _ => button.SendClicked()),
            Entry entry => ($"Entry: \"{entry.Text}\"{(string.IsNullOrEmpty(entry.Text) && entry.Placeholder != null ? $" ({entry.Placeholder})" : "")}", typed => entry.Text = typed),
            CheckBox box => (box.IsChecked ? "[x]" : "[ ]", _ => box.IsChecked = !box.IsChecked),
            Image image => ($"Image: {image.Source}", null),
            CachedImage cached => ($"Image: {cached.Source}", null),
            SvgImage svg => ($"Svg: {svg.SvgSource}", null),
            WebView web => (Clip($"WebView: {web.Source}"), null),
            MTAdView ad => ($"Ad: {ad.AdsId}", null),
            RefreshView refresh => ("(pull to refresh)" + (refresh.IsRefreshing ? " refreshing" : ""), _ => refresh.IsRefreshing = true),
            ListView { IsPullToRefreshEnabled: true } list => ("(pull to refresh)" + (list.IsRefreshing ? " refreshing" : ""), _ => list.BeginRefresh()),
            _ => (null, null),
        };
        // An element with no action of its own but with a tap gesture becomes tappable through the
        // first TapGestureRecognizer.
        if (shown.Act == null && element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            shown = ((shown.Text ?? view.GetType().Name) + " (tap)", _ => tap.SendTapped(view));
        // A horizontal row with no text of its own is joined onto one line when it has at most 6
        // lines.
        if (shown.Text == null && element is StackLayout { Orientation: StackOrientation.Horizontal } row)
        {
            WalkJoined(null, row.Children, depth, 6);
            return;
        }
        // Children of a shown element are indented one level under it; an element that shows
        // nothing leaves its children at its own depth.
        if (shown.Act != null)
            Number(depth++, shown.Text, shown.Act);
        else if (shown.Text != null)
            Emit(depth++, shown.Text);
        // A string EmptyView is printed only when the list has no realized items.
        if (element is ItemsView { RealizedItems.Count: 0, EmptyView: string empty })
            Emit(depth, empty);
        foreach (var child in element.LogicalChildren.ToList())
            Walk(child, depth);
    }

    static void Select(SelectableItemsView items, object item)
    {
        // Multiple mode toggles: Remove returns false when the item was not selected, and then it
        // is added.
        if (items.SelectionMode == SelectionMode.Single)
            items.SelectedItem = item;
        else if (!items.SelectedItems.Remove(item))
            items.SelectedItems.Add(item);
    }

    static string Clip(string text)
    {
        // Null for blank text, so Walk prints no line for an empty label.
        if (string.IsNullOrWhiteSpace(text))
            return null;
        text = string.Join(" / ", text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        // Lines are trimmed, empty ones dropped and the rest joined with " / "; over 150
        // characters keeps 149 plus "…", 150 in all.
        return text.Length > 150 ? text[..149] + "…" : text;
    }
}

/// <summary>
/// Nothing runs until Pump is called; it then runs posted work one item at a time on the calling
/// thread.
/// </summary>
public sealed class UiContext : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
    int running;

    public Action<Exception> Failed { get; set; }

    /// <summary>
    /// Send is not overridden, so the base class runs the callback at once on the caller's thread,
    /// outside the queue.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

    /// <summary>
    /// Copies are this same object, so all share one queue and one running count.
    /// </summary>
    public override SynchronizationContext CreateCopy() => this;

    // Async void methods (the app's handlers) report their start and end.
    public override void OperationStarted() => Interlocked.Increment(ref running);

    public override void OperationCompleted() => Interlocked.Decrement(ref running);

    // Runs posted work until none comes for idleMs while no async void handler runs (or mayWait says no), for at most capMs.
    public void Pump(Func<bool> mayWait, int idleMs = 300, int capMs = 15000)
    {
        // TickCount64 counts milliseconds, so with the defaults Pump returns after 300 ms with no
        // work and no running handler, and after 15 seconds at most.
        long end = Environment.TickCount64 + capMs;
        while (Environment.TickCount64 < end)
        {
            if (!queue.TryTake(out var work, idleMs))
            {
                if (Volatile.Read(ref running) > 0 && mayWait())
                    continue;
                return;
            }
            try
            {
                work.Callback(work.State);
            }
            catch (Exception ex)
            {
                // A failing callback is reported and pumping goes on.
                Failed?.Invoke(ex);
            }
        }
    }
}

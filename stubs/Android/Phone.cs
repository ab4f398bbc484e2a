// Part of the phone stand-in: the device itself. It installs the app from the folder of its
// activity's assembly (AndroidManifest.xml, Assets), keeps the phone's storage in one data folder,
// runs the activity on the main loop as Android does, shows the app's pages (raising their
// appearing and disappearing as Android's renderers do) and draws them as text: one screen after
// each touch command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Android.StandIn
{
    public sealed class Phone
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly TextWriter _screenOut;
        readonly StreamWriter _logcat;
        readonly string _documentsDir;
        readonly CultureInfo _culture;
        readonly List<object> _dialogs = new List<object>();
        readonly List<string> _told = new List<string>();
        Activity _activity;
        Xamarin.Forms.Application _app;
        bool _inBackground;
        List<Page> _shown = new List<Page>();
        List<(Element View, string Text)> _targets = new List<(Element, string)>();
        List<(ListView List, int Index, Cell Cell, List<string> Texts)> _rows = new List<(ListView, int, Cell, List<string>)>();

        public static Phone Current { get; private set; }

        public string DataFolder { get; }

        public bool IsRunning => Current == this;

        internal string AppFolder { get; private set; }

        internal XDocument Manifest { get; private set; }

        internal MainLoop Loop { get; }

        /// <summary>
        /// The user's answers to permission requests; none at first, as on a new phone.
        /// </summary>
        internal Dictionary<string, Permission> Permissions { get; } = new Dictionary<string, Permission>();

        string AppLabel => Manifest?.Root.Element("application")?.Attribute(AndroidNs + "label")?.Value ?? "The app";

        string PermissionsFile => Path.Combine(DataFolder, "permissions.txt");

        /// <summary>
        /// Starts the app as Android does: the activity is created, then OnCreate, OnStart and
        /// OnResume run on the main thread. afterCreate runs there right after OnCreate. The app's
        /// console output goes to logcat.txt in the data folder, which also holds the shared
        /// preferences, the app's files folder (SpecialFolder.Personal) and the shared storage. The
        /// phone's language is English (United States).
        /// </summary>
        public static Phone Start(Func<Activity> createActivity, string dataFolder = "device-data", Action afterCreate = null)
        {
            if (Current != null)
                throw new InvalidOperationException("A phone is running already; quit it first.");
            return new Phone(createActivity, dataFolder, afterCreate);
        }

        Phone(Func<Activity> createActivity, string dataFolder, Action afterCreate)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            string files = Path.Combine(DataFolder, "files");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(Path.Combine(DataFolder, "sdcard", Android.OS.Environment.DirectoryDocuments));
            if (File.Exists(PermissionsFile))
                foreach (var line in File.ReadAllLines(PermissionsFile).Select(l => l.Split('=')))
                    Permissions[line[0]] = Enum.Parse<Permission>(line[1]);

            _culture = CultureInfo.DefaultThreadCurrentCulture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            _screenOut = Console.Out;
            _logcat = new StreamWriter(Path.Combine(DataFolder, "logcat.txt"), true) { AutoFlush = true };
            Console.SetOut(TextWriter.Synchronized(_logcat));
            _documentsDir = System.Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);

            Current = this;
            Loop = new MainLoop(Crash, ShowPages);
            Loop.Send(_ =>
            {
                _activity = createActivity();
                AppFolder = Path.GetDirectoryName(_activity.GetType().Assembly.Location);
                Manifest = XDocument.Load(Path.Combine(AppFolder, "AndroidManifest.xml"));
                Android.App.Application.Context = new Android.App.Application();
                _activity.OnCreate(null);
                afterCreate?.Invoke();
                _activity.OnStart();
                _activity.OnResume();
            }, null);
        }

        /// <summary>
        /// Runs one command and returns the screen after it, once the app is idle.
        /// </summary>
        public string Do(string command)
        {
            if (!IsRunning)
                return "?? the app is not running\n";
            var (verb, rest) = Split(command);
            string note = null;
            switch (verb)
            {
                case "quit":
                    Quit();
                    return "";
                case "wait":
                    if (double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                        Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    else
                        note = "?? wait takes seconds";
                    break;
                case "screen":
                case "":
                    break;
                default:
                    Loop.Send(_ =>
                    {
                        try { note = Run(verb, rest); }
                        catch (Exception e) { Crash(e); }
                    }, null);
                    break;
            }
            string screen = Screen();
            return note == null ? screen : note + "\n" + screen;
        }

        /// <summary>
        /// The screen once the app is idle: the main loop has nothing to run, and no async void
        /// method is under way unless it waits for the user's answer to a dialog.
        /// </summary>
        public string Screen()
        {
            if (!IsRunning)
                return "?? the app is not running\n";
            var stopWaiting = DateTime.UtcNow.AddSeconds(10);
            for (int quiet = 0; quiet < 3 && DateTime.UtcNow < stopWaiting.AddSeconds(20);)
            {
                Thread.Sleep(10);
                bool dialogWaits;
                lock (_dialogs)
                    dialogWaits = _dialogs.Count > 0;
                quiet = Loop.IsIdle(!dialogWaits && !_inBackground && DateTime.UtcNow < stopWaiting) ? quiet + 1 : 0;
            }
            string screen = null;
            Loop.Send(_ => screen = Render(), null);
            return screen;
        }

        public void Quit()
        {
            if (Current != this)
                return;
            // Quitting runs OnPause and OnStop through MoveToBack but never OnDestroy, as when
            // Android ends the process of an app that is in the background.
            if (!_inBackground)
                Loop.Send(_ => MoveToBack(), null);
            Loop.Stop();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Console.SetOut(_screenOut);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = _culture;
            _logcat.Dispose();
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", _documentsDir);
            Current = null;
        }

        /// <summary>
        /// The Xamarin.Forms application the activity loaded: its pages go on the screen, and its
        /// alerts and action sheets wait for an answer.
        /// </summary>
        internal void Show(Xamarin.Forms.Application app)
        {
            _app = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => { lock (_dialogs) _dialogs.Add(alert); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => { lock (_dialogs) _dialogs.Add(sheet); });
        }

        internal void Tell(string line)
        {
            lock (_told)
                _told.Add(line);
        }

        /// <summary>
        /// The intent only becomes a line on the next screen. Nothing is launched and the activity
        /// is neither paused nor stopped. On Android the activity that handles the intent would
        /// start, or ActivityNotFoundException would be thrown when none does, and this activity
        /// would be paused.
        /// </summary>
        internal void StartActivity(Intent intent)
        {
            string path = intent.Data?.ToString().StartsWith("file:") == true ? intent.Data.Path : null;
            if (intent.Action == Intent.ActionView && path != null)
                Tell($">> view {path} ({intent.Type}, {(File.Exists(path) ? new FileInfo(path).Length + " bytes" : "no such file")})");
            else
                Tell($">> {intent.Action} {intent.Data} {intent.Type}".TrimEnd());
        }

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            if (permissions.All(p => Permissions.TryGetValue(p, out var answer) && answer == Permission.Granted))
                Loop.Post(_ => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()), null);
            else
                lock (_dialogs)
                    _dialogs.Add(new PermissionDialog { Activity = activity, Permissions = permissions, RequestCode = requestCode });
        }

        internal void MoveToBack()
        {
            _inBackground = true;
            _activity.OnPause();
            _activity.OnStop();
        }

        void Crash(Exception e)
        {
            Console.WriteLine($"AndroidRuntime: FATAL EXCEPTION: main\n{e}");
            Tell($"!! {AppLabel} has stopped: {e.GetType().Name}: {e.Message}");
        }

        /// <summary>
        /// Raises appearing and disappearing, as Android's renderers do, when the shown pages
        /// change: the main page, the current page of a navigation page, the current tab.
        /// </summary>
        void ShowPages()
        {
            for (int i = 0; i < 10; i++)
            {
                var chain = new List<Page>();
                // Only the main page and the current pages of its containers form the chain. A
                // page pushed modally is therefore neither drawn nor sent appearing, although
                // Xamarin.Forms on Android shows it above the main page.
                for (Page page = _app?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                    chain.Add(page);
                if (chain.SequenceEqual(_shown))
                    return;
                var gone = _shown.Except(chain).Reverse().ToList();
                var come = chain.Except(_shown).ToList();
                _shown = chain;
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in chain)
                    page.IsPlatformEnabled = true;
                foreach (var page in come)
                    page.SendAppearing();
            }
        }

        string Run(string verb, string rest)
        {
            if (_inBackground && verb != "resume")
                return $"?? {AppLabel} is in the background; resume brings it back";
            var (target, value) = Split(rest);
            bool dialogWaits;
            lock (_dialogs)
                dialogWaits = _dialogs.Count > 0;
            // A waiting dialog is modal: the page beneath takes no touch until it is answered.
            if (dialogWaits && "tap type enter pick date row tab".Split(' ').Contains(verb))
                return "?? a dialog waits: answer it (or back)";
            switch (verb)
            {
                case "tap":
                    return Tap(Unquote(rest));
                case "type":
                    return With<InputView>(target, input => { input.Text = value; });
                case "enter":
                    return With<Entry>(Unquote(rest), entry => entry.SendCompleted());
                case "pick":
                    return With<Picker>(target, picker =>
                    {
                        int index = picker.Items.ToList().FindIndex(item => Same(item, Unquote(value)));
                        if (index < 0)
                            return $"?? {target} has no item {value}";
                        picker.SelectedIndex = index;
                        return null;
                    });
                case "date":
                    if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                        return "?? a date is yyyy-MM-dd";
                    return With<DatePicker>(target, picker => { picker.Date = date; });
                case "row":
                    return With<ListView>(target, list =>
                    {
                        if (!int.TryParse(value, out int index) || index < 0 || index >= list.TemplatedItems.Count)
                            return $"?? {target} has no row {value}";
                        list.NotifyRowTapped(index, list.TemplatedItems[index]);
                        return null;
                    });
                case "tab":
                    var tabs = _shown.OfType<TabbedPage>().LastOrDefault();
                    if (tabs == null || !int.TryParse(rest, out int tab) || tab < 0 || tab >= tabs.Children.Count)
                        return $"?? no tab {rest}";
                    tabs.CurrentPage = tabs.Children[tab];
                    return null;
                case "back":
                    if (!Dismiss())
                        _activity.OnBackPressed();
                    return null;
                case "answer":
                    return Answer(Unquote(rest));
                case "allow":
                case "deny":
                    return Permit(verb == "allow");
                case "sleep":
                    MoveToBack();
                    return null;
                case "resume":
                    if (!_inBackground)
                        return $"?? {AppLabel} is in the foreground";
                    _inBackground = false;
                    // Coming back from the background runs OnStart and OnResume directly. Android
                    // calls OnRestart first when a stopped activity returns.
                    _activity.OnStart();
                    _activity.OnResume();
                    return null;
                default:
                    return $"?? unknown command: {verb}";
            }
        }

        string Tap(string target)
        {
            var view = Find(target, v => v is Button || Taps(v));
            if (view is Button button)
            {
                // A disabled button is not clicked, as on Android, but the command also reports
                // it, where a real touch on the phone passes with no sign.
                if (!button.IsEnabled)
                    return $"?? {target} is disabled";
                button.SendClicked();
                return null;
            }
            if (view is View tappable && Taps(tappable))
            {
                foreach (var tap in tappable.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    tap.SendTapped(tappable);
                return null;
            }
            var row = _rows.FirstOrDefault(r => r.Texts.Any(text => Same(text, target)));
            if (row.List == null)
                return view == null ? $"?? nothing to tap: {target}" : $"?? {target} does not respond to taps";
            row.List.NotifyRowTapped(row.Index, row.Cell);
            return null;
        }

        string With<T>(string target, Action<T> act) where T : Element => With<T>(target, view => { act(view); return null; });

        string With<T>(string target, Func<T, string> act) where T : Element
        {
            if (!(Find(target, v => v is T) is T view))
                return $"?? no {typeof(T).Name} {target}";
            if (view is VisualElement visual && !visual.IsEnabled)
                return $"?? {target} is disabled";
            return act(view);
        }

        /// <summary>
        /// A target is a number from the last screen, an x:Name on the page, or the text of a view
        /// that fits, as the screen shows it now.
        /// </summary>
        Element Find(string target, Func<Element, bool> fits)
        {
            if (int.TryParse(target, out int number) && number >= 1 && number <= _targets.Count)
                return _targets[number - 1].View;
            Element named = null;
            try { named = _shown.LastOrDefault()?.FindByName<Element>(target); }
            catch (InvalidOperationException) { }
            Render(false);
            return named ?? _targets.FirstOrDefault(t => fits(t.View) && Same(t.Text, target)).View;
        }

        string Answer(string button)
        {
            lock (_dialogs)
            {
                for (int i = _dialogs.Count - 1; i >= 0; i--)
                {
                    if (_dialogs[i] is AlertArguments alert && (Same(alert.Accept, button) || Same(alert.Cancel, button)))
                    {
                        _dialogs.RemoveAt(i);
                        alert.SetResult(Same(alert.Accept, button));
                        return null;
                    }
                    if (_dialogs[i] is ActionSheetArguments sheet && SheetButtons(sheet).FirstOrDefault(b => Same(b, button)) is string chosen)
                    {
                        _dialogs.RemoveAt(i);
                        sheet.SetResult(chosen);
                        return null;
                    }
                }
            }
            return $"?? no dialog has the button {button}";
        }

        /// <summary>
        /// The back button cancels the newest dialog, as on Android; false when none waits.
        /// </summary>
        bool Dismiss()
        {
            object dialog;
            lock (_dialogs)
                dialog = _dialogs.LastOrDefault();
            switch (dialog)
            {
                case AlertArguments alert:
                    return Answer(alert.Cancel) == null;
                case ActionSheetArguments sheet when sheet.Cancel != null:
                    return Answer(sheet.Cancel) == null;
                case PermissionDialog _:
                    return Permit(false) == null;
            }
            return false;
        }

        string Permit(bool allow)
        {
            PermissionDialog dialog;
            lock (_dialogs)
            {
                dialog = _dialogs.OfType<PermissionDialog>().FirstOrDefault();
                _dialogs.Remove(dialog);
            }
            if (dialog == null)
                return "?? no permission dialog";
            var answer = allow ? Permission.Granted : Permission.Denied;
            // One answer covers every permission in the request. Android asks for each permission
            // group in its own dialog and records each answer separately.
            foreach (var permission in dialog.Permissions)
                Permissions[permission] = answer;
            File.WriteAllLines(PermissionsFile, Permissions.Select(p => $"{p.Key}={p.Value}"));
            dialog.Activity.OnRequestPermissionsResult(dialog.RequestCode, dialog.Permissions, dialog.Permissions.Select(p => answer).ToArray());
            return null;
        }

        /// <summary>
        /// The screen; with tell, what the app asked of the phone since the last one too.
        /// </summary>
        string Render(bool tell = true)
        {
            var screen = new StringBuilder();
            _targets = new List<(Element, string)>();
            _rows = new List<(ListView, int, Cell, List<string>)>();
            var page = _shown.LastOrDefault();
            var tabs = _shown.OfType<TabbedPage>().LastOrDefault();
            if (_inBackground)
                screen.AppendLine($"(home screen; {AppLabel} is in the background)");
            else if (page != null)
            {
                screen.Append("=== ").Append((tabs ?? page).Title).Append(" ===");
                if (tabs != null)
                    screen.Append(" tabs: ").Append(string.Join(" | ", tabs.Children.Select((child, i) => child == tabs.CurrentPage ? $"[{i} {child.Title}]" : $"{i} {child.Title}")));
                screen.AppendLine();
                Draw(page, screen);
                lock (_dialogs)
                    foreach (var dialog in _dialogs)
                        screen.AppendLine(Describe(dialog));
            }
            lock (_told)
            {
                if (tell)
                {
                    _told.ForEach(line => screen.AppendLine(line));
                    _told.Clear();
                }
            }
            return screen.ToString();
        }

        void Draw(Element element, StringBuilder screen)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    if (!string.IsNullOrEmpty(TextOf(label)))
                        Number(screen, label, $"label {Flat(TextOf(label))}{(Taps(label) ? " (tap)" : "")}", TextOf(label));
                    return;
                case Entry entry:
                    Number(screen, entry, $"entry{Named(entry.Placeholder)}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", entry.Placeholder);
                    return;
                case Editor editor:
                    Number(screen, editor, $"editor{Named(editor.Placeholder)}: {Flat(editor.Text)}", editor.Placeholder);
                    return;
                case Button button:
                    Number(screen, button, $"button {button.Text}", button.Text);
                    return;
                case Picker picker:
                    Number(screen, picker, $"picker{Named(picker.Title)}: {string.Join(" | ", picker.Items.Select((item, i) => i == picker.SelectedIndex ? $"[{item}]" : item))}", picker.Title);
                    return;
                case DatePicker date:
                    Number(screen, date, $"date {date.Date:yyyy-MM-dd}", null);
                    return;
                case Image image:
                    Number(screen, image, $"image {SourceOf(image.Source)}", null);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        screen.AppendLine("     (busy)");
                    return;
                case ListView list:
                    var cells = list.TemplatedItems;
                    Number(screen, list, $"list, {cells.Count} rows", null);
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var parts = new List<string>();
                        var texts = new List<string>();
                        DrawRow(cells[i], parts, texts);
                        _rows.Add((list, i, cells[i], texts));
                        screen.AppendLine($"       row {i}: {string.Join(" | ", parts)}");
                    }
                    return;
            }
            foreach (var child in element.LogicalChildren)
                Draw(child, screen);
        }

        /// <summary>
        /// A row as its item template draws it; the taps and buttons in it get numbers.
        /// </summary>
        void DrawRow(Element element, List<string> parts, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case TextCell cell:
                    foreach (var text in new[] { cell.Text, cell.Detail }.Where(t => !string.IsNullOrEmpty(t)))
                    {
                        parts.Add(Flat(text));
                        texts.Add(text);
                    }
                    return;
                case ViewCell cell:
                    DrawRow(cell.View, parts, texts);
                    return;
                case Label label when !string.IsNullOrEmpty(TextOf(label)):
                    texts.Add(TextOf(label));
                    parts.Add(Taps(label) ? $"{Number(label, TextOf(label))}. {Flat(TextOf(label))} (tap)" : Flat(TextOf(label)));
                    return;
                case Button button:
                    parts.Add($"{Number(button, button.Text)}. button {button.Text}{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Image image:
                    parts.Add($"image {SourceOf(image.Source)}");
                    return;
            }
            foreach (var child in element.LogicalChildren)
                DrawRow(child, parts, texts);
        }

        void Number(StringBuilder screen, VisualElement view, string line, string text)
        {
            screen.AppendLine($"{Number(view, text),4}. {line}{(view.IsEnabled ? "" : " (disabled)")}");
        }

        int Number(Element view, string text)
        {
            _targets.Add((view, text));
            return _targets.Count;
        }

        string Describe(object dialog)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    return $"  alert {alert.Title}: {Flat(alert.Message)} {Buttons(alert.Accept, alert.Cancel)}";
                case ActionSheetArguments sheet:
                    return $"  action sheet {sheet.Title}: {Buttons(SheetButtons(sheet).ToArray())}";
                case PermissionDialog request:
                    var wants = request.Permissions.Select(p => p == global::Android.Manifest.Permission.WriteExternalStorage ? "access photos, media, and files on your device" : "use " + p);
                    return $"  permission: Allow {AppLabel} to {string.Join(" and ", wants)}? [allow] [deny]";
            }
            return dialog.ToString();
        }

        static IEnumerable<string> SheetButtons(ActionSheetArguments sheet) => (sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null);

        static string Buttons(params string[] buttons) => string.Join(" ", buttons.Where(b => b != null).Select(b => $"[{b}]"));

        static string TextOf(Label label) => label.FormattedText != null ? label.FormattedText.ToString() : label.Text;

        static bool Taps(Element view) => view is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string SourceOf(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return "(" + source.GetType().Name.Replace("ImageSource", "").ToLowerInvariant() + ")";
            }
        }

        static string Named(string name) => string.IsNullOrEmpty(name) ? "" : " " + name;

        static string Flat(string text) => text?.Replace("\r\n", " / ").Replace("\n", " / ");

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static string Unquote(string text) => text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;

        /// <summary>
        /// The first word, or a "quoted phrase", and the rest.
        /// </summary>
        static (string Head, string Tail) Split(string text)
        {
            text = text.Trim();
            int end = text.StartsWith("\"") ? text.IndexOf('"', 1) : -1;
            if (end > 0)
                return (text.Substring(1, end - 1), text.Substring(end + 1).Trim());
            int space = text.IndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space), text.Substring(space + 1).Trim());
        }

        class PermissionDialog
        {
            public Activity Activity;
            public string[] Permissions;
            public int RequestCode;
        }
    }
}

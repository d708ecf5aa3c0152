// Stand-in for the phone's display and touch screen: prints what a person would see on the Forms pages and takes their commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms.Internals;
using Ctx = Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public static class TextScreen
    {
        public static global::Android.App.Activity Activity;
        public static bool Closed;

        class Line { public string Indent, Kind, Text; public Action Tap; public Element Element; public int N; }
        class Dialog { public string Kind, Title, Message, Cancel; public List<string> Buttons; public Action<string> Answer; }

        static readonly object gate = new object();
        static readonly StringBuilder seen = new StringBuilder();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realized = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static (string kind, string text, DateTime until) message;
        static List<Page> chain = new List<Page>();
        static List<Line> marks = new List<Line>();

        // Something the phone does outside the page (a toast, a notification, an opened link): printed at once.
        public static void Event(string line)
        {
            lock (gate) seen.AppendLine(line);
            Console.WriteLine(">> " + line);
        }

        public static void Message(string kind, string text, int ms)
        {
            message = (kind, text, DateTime.Now.AddMilliseconds(ms));
            Event($"{kind}: {text}");
        }

        static string Signal(string name) => (string)typeof(Page).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        // Forms sends alerts, action sheets and prompts through MessagingCenter; the phone shows them until answered. Pages appear as they come on screen.
        internal static void Listen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(gate, Signal("AlertSignalName"), (p, a) => Show(new Dialog
            {
                Kind = "Alert", Title = a.Title, Message = a.Message, Cancel = a.Cancel,
                Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToList(), Answer = v => a.SetResult(v != null && v == a.Accept)
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(gate, Signal("ActionSheetSignalName"), (p, a) => Show(new Dialog
            {
                Kind = "ActionSheet", Title = a.Title, Cancel = a.Cancel,
                Buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }).Where(b => b != null).ToList(), Answer = v => a.SetResult(v ?? a.Cancel)
            }));
            MessagingCenter.Subscribe<Page, PromptArguments>(gate, Signal("PromptSignalName"), (p, a) => Show(new Dialog
            {
                Kind = "Prompt", Title = a.Title, Message = a.Message, Cancel = a.Cancel,
                Buttons = new[] { a.Accept, a.Cancel }.ToList(), Answer = v => a.SetResult(v == null || v == a.Cancel ? null : v == a.Accept ? a.InitialValue : v)
            }));
            Device.StartTimer(TimeSpan.FromMilliseconds(50), () => { Sync(); return true; });
        }

        static void Show(Dialog d)
        {
            dialogs.Add(d);
            Event($"{d.Kind}: {d.Title} {d.Message}".Trim());
        }

        static void Close(Dialog d, string answer) { dialogs.Remove(d); d.Answer(answer); }

        static object PopupStack => Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup")?.GetProperty("Instance")?.GetValue(null) is object nav
            ? nav.GetType().GetProperty("PopupStack").GetValue(nav) : null;
        static Page TopPopup => (PopupStack as IEnumerable)?.Cast<Page>().LastOrDefault();

        static Page TopPage
        {
            get
            {
                var main = Application.Current?.MainPage;
                return main?.Navigation.ModalStack.LastOrDefault() ?? main;
            }
        }

        static Page Flyout(Page p) => p is FlyoutPage f ? f.Flyout : p.GetType().GetProperty("Master")?.GetValue(p) as Page;
        static Page Detail(Page p) => p is FlyoutPage f ? f.Detail : p.GetType().GetProperty("Detail")?.GetValue(p) as Page;
        static PropertyInfo Presented(Page p) => Flyout(p) == null ? null : p.GetType().GetProperty("IsPresented");

        // The open side menu (Android's drawer), if one is on screen.
        internal static Page OpenMenu()
        {
            var list = new List<Page>();
            Walk(TopPage, list);
            return list.FirstOrDefault(p => Presented(p) != null && (bool)Presented(p).GetValue(p));
        }

        internal static void CloseMenu(Page p) => Presented(p).SetValue(p, false);

        static void Walk(Page p, List<Page> list)
        {
            if (p == null) return;
            list.Add(p);
            if (p is NavigationPage n) Walk(n.CurrentPage, list);
            else if (p is TabbedPage t) Walk(t.CurrentPage, list);
            else if (Flyout(p) != null) { Walk(Flyout(p), list); Walk(Detail(p), list); }
        }

        // Pages that came on screen get Appearing, pages that left it get Disappearing, as Android's renderers do.
        public static void Sync()
        {
            var now = new List<Page>();
            if (!Closed) Walk(TopPage, now);
            foreach (var p in chain.AsEnumerable().Reverse().Where(p => !now.Contains(p)).ToList()) p.SendDisappearing();
            foreach (var p in now.Concat(new[] { TopPopup }).Where(p => p != null && !p.IsPlatformEnabled)) p.IsPlatformEnabled = true;
            foreach (var p in now.Where(p => !chain.Contains(p)).ToList()) p.SendAppearing();
            chain = now;
        }

        public static string Render()
        {
            Sync();
            var lines = new List<Line>();
            var layers = new List<(string head, Func<List<Line>> body)>();
            if (Closed) layers.Add(("== Home screen (app closed)", () => new List<Line>()));
            else
            {
                var page = TopPage;
                if (page != null) layers.Add((null, () => PageLines(page)));
                var popup = TopPopup;
                if (popup != null) layers.Add(($"== Popup {popup.GetType().Name}", () => Content(popup)));
            }
            var dialog = dialogs.LastOrDefault();
            if (dialog != null) layers.Add(($"== {dialog.Kind}: {dialog.Title}", () =>
            {
                var l = new List<Line>();
                if (!string.IsNullOrEmpty(dialog.Message)) l.Add(new Line { Kind = "Message", Text = dialog.Message });
                foreach (var b in dialog.Buttons) l.Add(new Line { Kind = "Button", Text = b, Tap = () => Close(dialog, b) });
                return l;
            }));
            var sb = new StringBuilder();
            int n = 0;
            marks = new List<Line>();
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i].head != null) sb.AppendLine(layers[i].head);
                foreach (var line in layers[i].body())
                {
                    if (i == layers.Count - 1 && (line.Tap != null || line.Element != null)) { line.N = ++n; marks.Add(line); }
                    sb.Append(line.Indent).Append(line.N > 0 ? $"[{line.N}] " : "").Append(line.Kind).AppendLine(line.Text == null ? "" : ": " + line.Text);
                }
            }
            if (message.text != null && message.until > DateTime.Now) sb.AppendLine($"{message.kind}: {message.text}");
            sb.AppendLine("== end");
            return sb.ToString();
        }

        static List<Line> PageLines(Page page)
        {
            var lines = new List<Line>();
            var owners = new List<Page>();
            while (true)
            {
                owners.Add(page);
                if (page is NavigationPage n) page = n.CurrentPage;
                else if (page is TabbedPage t)
                {
                    foreach (var child in t.Children)
                    {
                        var c = child;
                        lines.Add(new Line { Kind = "Tab", Text = c.Title + (c == t.CurrentPage ? " *" : ""), Tap = () => t.CurrentPage = c });
                    }
                    page = t.CurrentPage;
                }
                else if (Flyout(page) != null)
                {
                    var open = (bool)Presented(page).GetValue(page);
                    if (open) lines.Add(new Line { Kind = "Menu", Text = "open" });
                    page = open ? Flyout(page) : Detail(page);
                }
                else break;
                if (page == null) return lines;
            }
            lines.Insert(0, new Line { Kind = "== Page " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title) });
            foreach (var item in owners.SelectMany(o => o.ToolbarItems))
            {
                var ti = item;
                lines.Add(new Line { Kind = "ToolbarItem", Text = ti.Text ?? Source(ti.IconImageSource), Tap = () => ((IMenuItemController)ti).Activate() });
            }
            lines.AddRange(Content(page));
            return lines;
        }

        static List<Line> Content(Element root)
        {
            var lines = new List<Line>();
            Add(root is ContentPage cp ? cp.Content : root, "", lines);
            return lines;
        }

        static string Source(ImageSource s) => s switch
        {
            null => null,
            FileImageSource f => f.File,
            UriImageSource u => u.Uri?.ToString(),
            FontImageSource g => g.Glyph,
            _ => "(" + s.GetType().Name + ")"
        };

        static string Flat(string s) => s == null ? "" : Regex.Replace(s, @"\s*\n\s*", " ").Trim();

        static void Add(Element e, string indent, List<Line> lines)
        {
            if (e == null) return;
            if (e is VisualElement ve && (!ve.IsVisible || ve.Opacity <= 0)) return;
            var view = e as View;
            var tap = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            Action tapped = tap == null ? null : () => tap.SendTapped(view);
            void L(string kind, string text, Action act = null, Element input = null) => lines.Add(new Line { Indent = indent, Kind = kind, Text = text, Tap = act ?? tapped, Element = input });
            string Field(string placeholder, string text) => string.IsNullOrEmpty(placeholder) ? text : $"{placeholder} = {text}";

            switch (e)
            {
                case Label l: L("Label", Flat(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text)); return;
                case Button b: L("Button", Flat(b.Text) + (b.IsEnabled ? "" : " (disabled)"), () => { if (b.IsEnabled) b.SendClicked(); }); return;
                case ImageButton ib: L("ImageButton", Source(ib.Source), () => ib.SendClicked()); return;
                // A tap on an entry does nothing here, with no focus or keyboard; text arrives
                // only through the type command.
                case Entry en: L("Entry", Field(en.Placeholder, en.IsPassword ? new string('•', en.Text?.Length ?? 0) : en.Text), () => { }, en); return;
                case Editor ed: L("Editor", Field(ed.Placeholder, ed.Text), () => { }, ed); return;
                case SearchBar sb: L("SearchBar", Field(sb.Placeholder, sb.Text), () => { }, sb); return;
                case Picker pk: L("Picker", Field(pk.Title, pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : ""), () => { }, pk); return;
                // A Format of "d" or none shows as dd.MM.yyyy whatever the culture, while on a
                // device "d" follows the culture's short date.
                case DatePicker dp: L("DatePicker", dp.Date.ToString(string.IsNullOrEmpty(dp.Format) || dp.Format == "d" ? "dd.MM.yyyy" : dp.Format), () => { }, dp); return;
                case TimePicker tp: L("TimePicker", DateTime.Today.Add(tp.Time).ToString("HH:mm"), () => { }, tp); return;
                case Switch sw: L("Switch", sw.IsToggled ? "on" : "off", () => sw.IsToggled = !sw.IsToggled); return;
                case CheckBox cb: L("CheckBox", cb.IsChecked ? "on" : "off", () => cb.IsChecked = !cb.IsChecked); return;
                case ActivityIndicator ai: if (ai.IsRunning) L("Busy", "..."); return;
                case WebView wv:
                    WebViewRenderer.Attach(wv);
                    L("WebView", wv.Source is UrlWebViewSource u ? u.Url : wv.Source is HtmlWebViewSource h ? Flat(Regex.Replace(h.Html ?? "", "<[^>]*>", " ")) : "");
                    return;
                case ListView lv:
                    Add(lv.Header as View, indent, lines);
                    var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i]; var index = i;
                        Row(cell is ViewCell vc ? vc.View : null, cell is TextCell tc ? Flat(tc.Text + " " + tc.Detail) : null, () => lv.NotifyRowTapped(index, cell), indent, lines);
                    }
                    Add(lv.Footer as View, indent, lines);
                    return;
                case ItemsView iv:
                    var made = realized.GetOrCreateValue(iv);
                    foreach (var item in iv.ItemsSource ?? new object[0])
                    {
                        var it = item;
                        if (!made.TryGetValue(it, out var v) && iv.ItemTemplate != null)
                        {
                            var template = iv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(it, iv) : iv.ItemTemplate;
                            v = template.CreateContent() is ViewCell c ? c.View : template.CreateContent() as View;
                            v.BindingContext = it; v.Parent = iv; made[it] = v;
                        }
                        Action select = iv is SelectableItemsView s && s.SelectionMode != SelectionMode.None
                            ? () => { if (s.SelectionMode == SelectionMode.Single) s.SelectedItem = it; else s.SelectedItems.Add(it); } : (Action)null;
                        Row(v, v == null ? it?.ToString() : null, select, indent, lines);
                    }
                    return;
            }
            var image = e.GetType().GetProperty("Source");
            if (image != null && typeof(ImageSource).IsAssignableFrom(image.PropertyType))
            {
                var src = Source((ImageSource)image.GetValue(e));
                if (src != null || tapped != null) L("Image", src);
                return;
            }
            var children = ((IElementController)e).LogicalChildren;
            if (tapped != null) Row(e, null, tapped, indent, lines, children, "Tap");
            else foreach (var child in children) Add(child, indent, lines);
        }

        // A list row or a tappable group: one line with its texts, then what inside it can be tapped, typed into or seen.
        static void Row(Element content, string text, Action tap, string indent, List<Line> lines, IEnumerable<Element> children = null, string kind = "Row")
        {
            var inner = new List<Line>();
            foreach (var child in children ?? new[] { content }) Add(child, indent + "  ", inner);
            var joined = text ?? string.Join(" | ", inner.Where(l => l.Kind == "Label" || l.Kind == "Button").Select(l => l.Text).Where(t => t != ""));
            lines.Add(new Line { Indent = indent, Kind = tap == null ? "Item" : kind, Text = joined, Tap = tap });
            lines.AddRange(inner.Where(l => !(l.Kind == "Label" && l.Tap == null)));
        }

        static IEnumerable<Element> Descendants(Element e) => e == null ? new Element[0]
            : ((IElementController)e).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        static Line Find(string what, Func<Line, bool> ok = null)
        {
            Render();
            var pool = marks.Where(ok ?? (_ => true)).ToList();
            if (int.TryParse(what, out var n)) return pool.FirstOrDefault(m => m.N == n);
            return pool.FirstOrDefault(m => m.Text == what) ?? pool.Where(m => $"{m.Kind}: {m.Text}".Contains(what, StringComparison.OrdinalIgnoreCase)).OrderBy(m => m.Text?.Length).FirstOrDefault();
        }

        // Is the text on screen, or was it shown since the last command (a toast, a notification)?
        public static bool Shows(string text)
        {
            lock (gate) if (seen.ToString().Contains(text)) return true;
            return Render().Contains(text);
        }

        static (string first, string rest) Split(string s)
        {
            s = s.Trim();
            if (s.StartsWith("\"")) { var end = s.IndexOf('"', 1); return end < 0 ? (s.Trim('"'), "") : (s.Substring(1, end - 1), s.Substring(end + 1).Trim()); }
            var sp = s.IndexOf(' ');
            return sp < 0 ? (s, "") : (s.Substring(0, sp), s.Substring(sp + 1).Trim());
        }

        static Type[] AppTypes => Activity?.GetType().Assembly.GetTypes() ?? new Type[0];
        static T Make<T>() where T : class => AppTypes.Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract).Select(t => (T)Activator.CreateInstance(t)).FirstOrDefault();
        static Ctx.Context App => global::Android.App.Application.Context;

        // One command from the person or from Android; returns a note for the command line, or null.
        public static string Do(string command)
        {
            var (verb, arg) = Split(command);
            if (verb != "wait") lock (gate) seen.Clear();
            var dialog = dialogs.LastOrDefault();
            Line m;
            switch (verb)
            {
                case "": case "show": case "wait": return null;
                case "tap":
                    if ((m = Find(arg)) == null) return "!! nothing to tap: " + arg;
                    m.Tap?.Invoke();
                    return null;
                case "type":
                    var (which, value) = Split(arg);
                    if ((m = Find(which, l => l.Element is InputView || l.Element is SearchBar)) == null) return "!! no field: " + which;
                    // The whole text is set at once and Completed fires right after, which on a
                    // device comes only when the return key is pressed.
                    if (m.Element is Entry en) { en.Text = value; en.SendCompleted(); }
                    else if (m.Element is Editor ed) { ed.Text = value; ed.SendCompleted(); }
                    else if (m.Element is SearchBar sb) { sb.Text = value; sb.OnSearchButtonPressed(); }
                    return null;
                case "pick":
                    var (w, v) = Split(arg);
                    if ((m = Find(w, l => l.Element is Picker || l.Element is DatePicker || l.Element is TimePicker)) == null) return "!! no picker: " + w;
                    if (m.Element is Picker pk)
                    {
                        var i = pk.Items.IndexOf(v);
                        if (i < 0) i = pk.Items.ToList().FindIndex(x => x.Contains(v, StringComparison.OrdinalIgnoreCase));
                        if (i < 0 && int.TryParse(v, out var k)) i = k - 1;
                        if (i < 0 || i >= pk.Items.Count) return "!! no such choice: " + v;
                        pk.SelectedIndex = i;
                    }
                    else if (m.Element is DatePicker dp) dp.Date = DateTime.ParseExact(v, new[] { "dd.MM.yyyy", "yyyy-MM-dd" }, null, System.Globalization.DateTimeStyles.None);
                    else if (m.Element is TimePicker tp) tp.Time = TimeSpan.Parse(v);
                    return null;
                case "answer":
                    if (dialog == null) return "!! no dialog";
                    var button = int.TryParse(arg, out var b) && b >= 1 && b <= dialog.Buttons.Count ? dialog.Buttons[b - 1] : dialog.Buttons.FirstOrDefault(x => string.Equals(x, arg, StringComparison.OrdinalIgnoreCase));
                    Close(dialog, button ?? (dialog.Kind == "Prompt" ? arg : dialog.Kind == "Alert" ? null : arg));
                    return null;
                case "back":
                    if (dialog != null) Close(dialog, null);
                    else if (!Closed) Activity?.OnBackPressed();
                    return null;
                case "menu":
                    var list = new List<Page>();
                    Walk(TopPage, list);
                    var flyout = list.FirstOrDefault(p => Presented(p) != null);
                    if (flyout == null) return "!! no menu";
                    Presented(flyout).SetValue(flyout, !(bool)Presented(flyout).GetValue(flyout));
                    return null;
                case "refresh":
                    var lists = new List<Page>(); Walk(TopPage, lists);
                    var target = Descendants(TopPopup ?? lists.LastOrDefault()).FirstOrDefault(x => x is RefreshView || x is ListView l && l.IsPullToRefreshEnabled);
                    if (target is RefreshView rv) rv.IsRefreshing = true;
                    else if (target is ListView lr) lr.BeginRefresh();
                    else return "!! nothing to refresh";
                    return null;
                case "scroll": // to the end of the page's list or scroll view, as a finger does: its last row appears
                    var shown = new List<Page>(); Walk(TopPage, shown);
                    var sv = Descendants(shown.LastOrDefault()).FirstOrDefault(x => x is ListView || x is ScrollView);
                    // Only the last row gets ItemAppearing here; a real scroll raises it for each
                    // row that comes into view.
                    if (sv is ListView ls) { var rows = ((ITemplatedItemsView<Cell>)ls).TemplatedItems; if (rows.Count > 0) ls.SendCellAppearing(rows[rows.Count - 1]); }
                    else if (sv is ScrollView sc) ((IScrollViewController)sc).SetScrolledPosition(0, Math.Max(sc.ScrollY + 1, sc.ContentSize.Height - sc.Height)); // Forms raises Scrolled only on a move
                    else return "!! nothing to scroll";
                    return null;
                case "boot":
                    foreach (var t in AppTypes.Where(t => typeof(Ctx.BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttributes<global::Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(Ctx.Intent.ActionBootCompleted))))
                        ((Ctx.BroadcastReceiver)Activator.CreateInstance(t)).OnReceive(App, new Ctx.Intent(Ctx.Intent.ActionBootCompleted));
                    return null;
                case "tick":
                    List<(Ctx.BroadcastReceiver r, Ctx.IntentFilter f)> receivers;
                    lock (Ctx.Context.Receivers) receivers = Ctx.Context.Receivers.Where(x => x.filter.Action == Ctx.Intent.ActionTimeTick).ToList();
                    foreach (var x in receivers) x.r.OnReceive(App, new Ctx.Intent(Ctx.Intent.ActionTimeTick));
                    return receivers.Count == 0 ? "!! no receiver for the time tick" : null;
                case "alarm":
                    var alarm = Ctx.Context.Alarms.Repeating?.Intent;
                    if (alarm?.Class == null) return "!! no alarm set";
                    ((Ctx.BroadcastReceiver)Activator.CreateInstance(alarm.Class)).OnReceive(App, alarm);
                    return null;
                case "job":
                    var jobs = Ctx.Context.Jobs.AllPendingJobs;
                    // Every pending job starts at once on a new service instance, whatever its
                    // network or period, and OnStopJob is never called.
                    foreach (var job in jobs) ((global::Android.App.Job.JobService)Activator.CreateInstance(job.Service.Class)).OnStartJob(new global::Android.App.Job.JobParameters());
                    return jobs.Count == 0 ? "!! no job scheduled" : null;
                case "push":
                    var parts = arg.Split('|', 2);
                    // The message always goes to OnMessageReceived, whereas Firebase shows a
                    // notification message itself when the app is in the background; with no
                    // service type in the app it is dropped.
                    Make<Firebase.Messaging.FirebaseMessagingService>()?.OnMessageReceived(new Firebase.Messaging.RemoteMessage("phone", arg == "" ? null : // `push` alone: a data-only message
                        new Firebase.Messaging.RemoteMessage.Notification { Title = parts[0].Trim(), Body = parts.Length > 1 ? parts[1].Trim() : "" }));
                    return null;
                case "token":
                    // A new token is issued and saved before the service hears of it, so Token
                    // already holds the new value when OnNewToken runs.
                    Firebase.Messaging.FirebaseMessaging.NewToken();
                    Make<Firebase.Messaging.FirebaseMessagingService>()?.OnNewToken(Firebase.Messaging.FirebaseMessaging.Token);
                    return null;
                case "quit":
                    if (!Closed) Activity?.Finish();
                    return null;
                default: return "!! unknown command: " + verb;
            }
        }
    }
}

// Stand-in for the Android device's screen and touch input: shows the app's current page (title,
// visible labels, entries, buttons, lists, tappable views, toolbar items, images, web views) and its
// open alert or action sheet on the console whenever it changes, and takes what a user does there:
// fill an entry, tap, search, pull to refresh, go back, answer a dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class Screen
    {
        /// <summary>
        /// The screen is a fixed 360 by 640 units, whereas a real device reports its own display
        /// size.
        /// </summary>
        public const double Width = 360;
        public const double Height = 640;

        public static UiThread Ui { get; } = new UiThread();
        public static Screen Current { get; } = new Screen();

        Application app;
        Page shown;
        Exception crash;
        string printed;
        readonly List<object> dialogs = new List<object>();

        /// <summary>The address the app last handed to the browser.</summary>
        public Uri OpenedUri { get; private set; }

        Screen()
        {
            Ui.Idle += Print;
            // An exception on the UI thread is recorded and shown on the screen while the app
            // keeps running, whereas on Android an unhandled exception closes the app.
            Ui.Crashed += ex =>
            {
                crash = ex;
                Console.WriteLine("[crash] " + ex);
            };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => dialogs.Add(args));
        }

        /// <summary>
        /// Starts the app in this assembly as Android does: creates its MainLauncher activity.
        /// </summary>
        public static Screen Launch(Assembly appAssembly)
        {
            var type = appAssembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Ui.Invoke(() => ((Activity)Activator.CreateInstance(type)).Create(null));
            return Current;
        }

        internal void Load(Application application)
        {
            app = application;
            shown = null;
            crash = null;
            printed = null;
            dialogs.Clear();
            app.MainPage.IsPlatformEnabled = true;
            if (app.MainPage is NavigationPage nav)
            {
                nav.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(NavigationPage.CurrentPage))
                        Ui.Post(Show);
                };
            }
            app.SendStart();
            Show();
        }

        /// <summary>The page on top of the navigation stack, which Android's renderer shows.</summary>
        Page Top => app.MainPage is NavigationPage nav ? nav.Navigation.NavigationStack.Last() : app.MainPage;

        void Show()
        {
            var page = Top;
            if (page == shown)
                return;
            shown?.SendDisappearing();
            shown = page;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            page.Layout(new Rectangle(0, 0, Width, Height));
        }

        internal void OpenUri(Uri uri)
        {
            OpenedUri = uri;
            Console.WriteLine($"[browser] {uri}");
        }

        /// <summary>What the screen shows now.</summary>
        public string Text
        {
            get
            {
                string text = null;
                Ui.Invoke(() => text = Render());
                return text;
            }
        }

        void Print()
        {
            string text = Render();
            if (text != printed)
            {
                printed = text;
                Console.WriteLine(text + "\n");
            }
        }

        string Render()
        {
            if (app == null)
                return "";
            var page = Top;
            var lines = new List<string>();
            if (crash != null)
                lines.Add("[crash] " + crash.Message);
            lines.Add($"== {page.Title} ==");
            lines.AddRange(page.ToolbarItems.Select(x => $"[toolbar] {x.Text.Trim()}"));
            Walk(page, lines, Names(page));
            if (dialogs.Count > 0)
                lines.Add(Describe(dialogs[0]));
            return string.Join("\n", lines);
        }

        /// <summary>The x:Name of each named view of the page.</summary>
        static Dictionary<object, string> Names(Page page)
        {
            var ret = new Dictionary<object, string>();
            foreach (var f in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is object v && !ret.ContainsKey(v))
                    ret[v] = f.Name;
            }
            return ret;
        }

        static string Tag(string kind, Element e, Dictionary<object, string> names) =>
            names.TryGetValue(e, out var name) ? $"[{kind} {name}]" : $"[{kind}]";

        static string Clean(string text) =>
            Regex.Replace(text ?? "", "[\uE000-\uF8FF]", m => $"<{(int)m.Value[0]:x4}>");

        /// <summary>Whether the view only shows text and pictures, so it fits on one line.</summary>
        static bool Plain(Element e) =>
            (e is Label || e is Image || e is Layout) && !Tappable(e) && ((IElementController)e).LogicalChildren.All(Plain);

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        void Walk(Element e, List<string> lines, Dictionary<object, string> names)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            switch (e)
            {
                case View tap when Tappable(tap):
                    lines.Add($"{Tag("tap", e, names)} {Summary(tap)}");
                    return;
                case StackLayout row when row.Orientation == StackOrientation.Horizontal && Plain(row):
                    lines.Add(Summary(row));
                    return;
                case Label label:
                    if (!string.IsNullOrWhiteSpace(label.Text))
                        lines.Add(Clean(label.Text));
                    return;
                case InputView input:
                    string text = input is Entry entry && entry.IsPassword ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    lines.Add($"{Tag(input is SearchBar ? "search" : "entry", e, names)} {text} ({input.Placeholder})");
                    return;
                case Button button:
                    lines.Add($"{Tag("button", e, names)} {Clean(button.Text)}");
                    return;
                case ProgressBar bar:
                    lines.Add($"[progress {bar.Progress:0.0}]");
                    return;
                case Image image:
                    lines.Add($"[image {Bytes(image.Source)}]");
                    return;
                case WebView web:
                    string html = (web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url ?? "";
                    html = Regex.Replace(html, @"\s+", " ");
                    lines.Add($"[web] {html.Substring(0, Math.Min(html.Length, 100))}");
                    return;
                case ListView list:
                    lines.Add($"{Tag("list", e, names)} " + string.Join(" | ", Rows(list).Select(r => Equals(r.Cell.BindingContext, list.SelectedItem) ? $"*{r.Text}*" : r.Text)));
                    return;
                case CarouselView carousel:
                    var images = carousel.ItemsSource?.OfType<byte[]>().Select(x => $"{x.Length} bytes") ?? new string[0];
                    lines.Add("[images] " + string.Join(", ", images));
                    return;
                case RefreshView refresh when refresh.IsRefreshing:
                    lines.Add("[refreshing]");
                    break;
            }
            foreach (var child in ((IElementController)e).LogicalChildren)
                Walk(child, lines, names);
        }

        /// <summary>The texts and images inside a view, on one line.</summary>
        static string Summary(Element e)
        {
            if (e is VisualElement v && !v.IsVisible)
                return "";
            switch (e)
            {
                case Label label: return Clean(label.Text);
                case Button button: return Clean(button.Text);
                case Image image: return $"[image {Bytes(image.Source)}]";
                case ViewCell cell: return Summary(cell.View);
            }
            var parts = ((IElementController)e).LogicalChildren.Select(Summary).Where(x => !string.IsNullOrWhiteSpace(x));
            return Regex.Replace(string.Join(" ", parts), @"\s+", " ");
        }

        static string Bytes(ImageSource source)
        {
            if (source is StreamImageSource s)
            {
                using (var stream = s.Stream(CancellationToken.None).Result)
                    return $"{stream.Length} bytes";
            }
            return source?.ToString() ?? "none";
        }

        static IEnumerable<(Cell Cell, string Text)> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < items.Count; i++)
                yield return (items[i], Summary(items[i]));
        }

        static string Describe(object dialog)
        {
            if (dialog is AlertArguments a)
                return $"[alert] {a.Title}: {a.Message} " + string.Join(" ", new[] { a.Accept, a.Cancel }.Where(x => x != null).Select(x => $"[{x}]"));
            var s = (ActionSheetArguments)dialog;
            return $"[sheet] {s.Title}: " + string.Join(" ", new[] { s.Cancel, s.Destruction }.Concat(s.Buttons).Where(x => x != null).Select(x => $"[{x}]"));
        }

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The visible views of the current page, with their x:Name where they have one.</summary>
        IEnumerable<(Element View, string Name)> Views()
        {
            var names = Names(Top);
            var stack = new Stack<Element>();
            stack.Push(Top);
            while (stack.Count > 0)
            {
                var e = stack.Pop();
                if (e is VisualElement v && !v.IsVisible)
                    continue;
                yield return (e, names.TryGetValue(e, out var name) ? name : null);
                foreach (var child in ((IElementController)e).LogicalChildren.Reverse())
                    stack.Push(child);
            }
        }

        /// <summary>Types the text into the entry or search bar with this x:Name or placeholder.</summary>
        public void Fill(string name, string text) => Ui.Invoke(() =>
        {
            var input = Views().FirstOrDefault(x => x.View is InputView i && (Same(x.Name, name) || Same(i.Placeholder, name))).View as InputView
                ?? throw new InvalidOperationException($"No entry named {name}.");
            input.Text = text;
        });

        /// <summary>
        /// Answers the open dialog with this button, or taps what has this x:Name or text: a
        /// toolbar item, a button, a tappable view, or a list's row ("list row" or the row's text).
        /// </summary>
        public void Tap(string target) => Ui.Invoke(() =>
        {
            if (dialogs.Count > 0)
            {
                Answer(target);
                return;
            }
            var views = Views().ToList();
            var named = views.FirstOrDefault(x => Same(x.Name, target)).View;
            var button = named as Button ?? views.Select(x => x.View).OfType<Button>().FirstOrDefault(x => Same(x.Text, target));
            var toolbar = Top.ToolbarItems.FirstOrDefault(x => Same(x.Text, target));
            if (toolbar != null)
                ((IMenuItemController)toolbar).Activate();
            else if (TapView(named))
                return;
            else if (button != null)
                ((IButtonController)button).SendClicked();
            else if (!TapView(views.Select(x => x.View).FirstOrDefault(x => Tappable(x) && Summary(x).IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0)) && !TapRow(views, target))
                throw new InvalidOperationException($"Nothing to tap: {target}.");
        });

        static bool TapView(Element e)
        {
            if (!Tappable(e))
                return false;
            foreach (var tap in ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped((View)e);
            return true;
        }

        static bool TapRow(List<(Element View, string Name)> views, string target)
        {
            foreach (var (view, name) in views.Where(x => x.View is ListView))
            {
                string row = name != null && target.StartsWith(name + " ", StringComparison.OrdinalIgnoreCase) ? target.Substring(name.Length + 1) : target;
                var rows = Rows((ListView)view).ToList();
                int i = rows.FindIndex(r => Same(r.Text, row));
                if (i >= 0)
                {
                    ((ListView)view).NotifyRowTapped(i, rows[i].Cell);
                    return true;
                }
            }
            return false;
        }

        void Answer(string button)
        {
            var dialog = dialogs[0];
            if (dialog is AlertArguments a && (Same(button, a.Accept) || Same(button, a.Cancel)))
                a.SetResult(Same(button, a.Accept));
            else if (dialog is ActionSheetArguments s && new[] { s.Cancel, s.Destruction }.Concat(s.Buttons).FirstOrDefault(x => Same(x, button)) is string choice)
                s.SetResult(choice);
            else
                throw new InvalidOperationException($"The dialog has no button {button}.");
            dialogs.RemoveAt(0);
        }

        /// <summary>Presses the search button of the page's search bar.</summary>
        public void Search() => Ui.Invoke(() =>
            ((ISearchBarController)(Views().Select(x => x.View).OfType<SearchBar>().FirstOrDefault()
                ?? throw new InvalidOperationException("No search bar."))).OnSearchButtonPressed());

        /// <summary>Pulls the page down to refresh it.</summary>
        public void Refresh() => Ui.Invoke(() =>
            (Views().Select(x => x.View).OfType<RefreshView>().FirstOrDefault()
                ?? throw new InvalidOperationException("Nothing to refresh.")).IsRefreshing = true);

        /// <summary>The back button: closes the open dialog, else leaves the page.</summary>
        public void Back() => Ui.Invoke(() =>
        {
            if (dialogs.Count > 0)
                Answer(dialogs[0] is AlertArguments a ? a.Cancel : ((ActionSheetArguments)dialogs[0]).Cancel);
            else
                app.MainPage.SendBackButtonPressed();
        });

        /// <summary>
        /// Carries out a typed line: "name = text" fills an entry; search, refresh and back; any
        /// other line taps or answers.
        /// </summary>
        public void Execute(string line)
        {
            line = line.Trim();
            int eq = line.IndexOf('=');
            try
            {
                if (eq > 0)
                    Fill(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                else if (line == "search")
                    Search();
                else if (line == "refresh")
                    Refresh();
                else if (line == "back")
                    Back();
                else if (line != "")
                    Tap(line);
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}

// Stands in for the phone's renderer, screen and finger: it shows the app's pages (marks them platform-enabled and
// sends Appearing/Disappearing as they come and go), shows alerts and action sheets and takes their answers, opens uris,
// and does what a finger does on the screen. The text screen (Program) and the tests both drive the app through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RendaNixHost
{
    public sealed class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    /* A prompt waiting for the user: an alert, an action sheet or the fingerprint reader. */
    public sealed class Dialog
    {
        public string Kind, Title, Message;
        public string[] Buttons;
        internal Action<string> Answer;
        public override string ToString() =>
            Kind + ": " + string.Join(" / ", new[] { Title, Message }.Where(s => !string.IsNullOrEmpty(s)))
            + "  " + string.Join(" ", Buttons.Select((b, i) => "[" + (i + 1) + " " + b + "]"));
    }

    public sealed class Phone
    {
        static MainLoop loop;
        static PropertiesFile store;
        public static Phone Current { get; private set; }

        public readonly List<Dialog> Dialogs = new List<Dialog>();
        public readonly List<Uri> Opened = new List<Uri>();
        public readonly List<Exception> Crashes = new List<Exception>();
        public TimeSpan Patience = TimeSpan.FromSeconds(30);
        readonly List<string> news = new List<string>();
        List<Page> shown = new List<Page>();
        VisualElement focused;

        /* Switches the phone on (once) and starts the app; Application.Properties live in propertiesFile. */
        public static Phone Start(Func<Application> createApp, string propertiesFile)
        {
            if (loop == null)
            {
                // The phone's locale: a US phone, whose times read "6:05:00 PM" (the app splits them at the space).
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US") { DateTimeFormat = { LongTimePattern = "h:mm:ss tt", ShortTimePattern = "h:mm tt" } };
                loop = new MainLoop { AfterEach = () => Current?.Refresh(), Crashed = e => Current?.Crash(e) };
                store = new PropertiesFile();
                HttpWatch.Start();
                loop.Invoke(() =>
                {
                    // Device.OpenUri only records the uri in Opened and in the news; no browser or
                    // other app starts, as it would on a phone.
                    Device.PlatformServices = new PlatformServices(loop, uri => Current?.Open(uri));
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                    DependencyService.RegisterSingleton<IDeserializer>(store);
                    Devices.Register();
                    MessagingCenter.Subscribe<Page, AlertArguments>(loop, Page.AlertSignalName, (page, a) => Current?.Show(new Dialog
                    {
                        Kind = "alert", Title = a.Title, Message = a.Message,
                        Buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(),
                        Answer = b => a.SetResult(b == a.Accept)
                    }));
                    MessagingCenter.Subscribe<Page, ActionSheetArguments>(loop, Page.ActionSheetSignalName, (page, a) => Current?.Show(new Dialog
                    {
                        Kind = "sheet", Title = a.Title,
                        Buttons = new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Append(a.Cancel).Where(b => b != null).ToArray(),
                        Answer = a.SetResult
                    }));
                    return 0;
                });
            }
            var phone = Current = new Phone();
            store.Path = propertiesFile;
            loop.ForgetOperations();
            phone.Act(() =>
            {
                var app = createApp();
                Application.Current = app;
                app.SendStart();
            });
            return phone;
        }

        /* Dialogs are dismissed, the app goes to sleep (it saves its Properties) and its pages leave the screen. */
        public void Stop()
        {
            while (Dialogs.Count > 0) Back();
            Act(() =>
            {
                Application.Current?.SendSleep();
                foreach (var p in Enumerable.Reverse(shown)) p.SendDisappearing();
                shown.Clear();
                Application.Current = null;
            });
        }

        internal void Show(Dialog d) { Dialogs.Add(d); }
        void Open(Uri uri) { Opened.Add(uri); news.Add("opened " + uri); }
        void Crash(Exception e)
        {
            Crashes.Add(e);
            news.Add("!! the app crashed: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
        }

        /* Runs a finger's action on the main thread, then waits until the app has done with it. */
        public void Act(Action action)
        {
            loop.Invoke(() => { action(); return 0; });
            WaitIdle();
        }

        public T Look<T>(Func<T> f) => loop.Invoke(f);

        public void WaitIdle()
        {
            var until = DateTime.UtcNow + Patience;
            for (int quiet = 0; quiet < 8; Thread.Sleep(10))
            {
                bool idle = !loop.Pending && HttpWatch.InFlight == 0 && (!loop.Running || Dialogs.Count > 0);
                quiet = idle ? quiet + 1 : 0;
                if (DateTime.UtcNow > until) { news.Add("(the app is still busy)"); return; }
            }
        }

        /* What a renderer does as pages come and go. */
        void Refresh()
        {
            // Pages get their events in batches, found by comparing the page chain before and
            // after, for at most ten rounds when Appearing or Disappearing handlers change the
            // pages again. A page that comes and goes within one batch gets no events, whereas a
            // renderer would send both.
            for (int n = 0; n < 10; n++)
            {
                var now = new List<Page>();
                if (Application.Current?.MainPage is Page main) Chain(main, now);
                var gone = shown.Where(p => !now.Contains(p)).Reverse().ToList();
                var come = now.Where(p => !shown.Contains(p)).ToList();
                if (gone.Count == 0 && come.Count == 0) return;
                shown = now;
                foreach (var p in gone) p.SendDisappearing();
                foreach (var p in come) { p.IsPlatformEnabled = true; p.SendAppearing(); }
            }
        }

        static void Chain(Page p, List<Page> into)
        {
            into.Add(p);
            if (p is FlyoutPage f)
            {
                if (f.IsPresented && f.Flyout != null) Chain(f.Flyout, into);
                if (f.Detail != null) Chain(f.Detail, into);
            }
            else if (p is IPageContainer<Page> c && c.CurrentPage != null)
                Chain(c.CurrentPage, into);
        }

        static Page Leaf(Page p) =>
            p is FlyoutPage f ? (f.IsPresented ? f.Flyout : Leaf(f.Detail))
            : p is IPageContainer<Page> c && c.CurrentPage != null ? Leaf(c.CurrentPage) : p;

        /* The page on the screen now. */
        public Page Page => Look(() => Application.Current?.MainPage is Page main ? Leaf(main) : null);
        public Dialog Dialog => Dialogs.FirstOrDefault();

        // ---- what is on the screen ----

        static IEnumerable<Element> Visible(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
            if (e is ListView || IsGrid(e)) yield break;
            foreach (var c in ((IElementController)e).LogicalChildren)
                foreach (var x in Visible(c)) yield return x;
        }

        IEnumerable<Element> OnScreen()
        {
            var chain = new List<Page>();
            Chain(Application.Current.MainPage, chain);
            var page = Leaf(Application.Current.MainPage);
            return chain.SelectMany(p => p.ToolbarItems).Concat(Visible(page).Skip(1));
        }

        static bool IsGrid(Element e) => !(e is ListView) && e.GetType().GetProperty("Columns") != null && e.GetType().GetProperty("ItemsSource") != null;
        static object Prop(object o, string name) => o?.GetType().GetProperty(name)?.GetValue(o);
        static string Q(string s) => "\"" + s?.Replace("\n", " / ") + "\"";
        static string Name(Element e) => e.StyleId;
        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Caption(Element e) => e switch
        {
            Button b => b.Text,
            Label l => l.Text ?? l.FormattedText?.ToString(),
            MenuItem m => m.Text,
            Entry x => x.Placeholder,
            _ => null
        };

        static string Value(Element e) => e switch
        {
            Entry x => Q(x.Text) + (string.IsNullOrEmpty(x.Text) && x.Placeholder != null ? " (" + x.Placeholder + ")" : ""),
            InputView x => Q(x.Text),
            Label x => Q(Caption(x)),
            Button x => "[" + x.Text + "]",
            ImageButton x => "[" + x.Source + "]",
            MenuItem x => "[" + x.Text + "]",
            Switch x => x.IsToggled ? "on" : "off",
            CheckBox x => x.IsChecked ? "[x]" : "[ ]",
            Picker x => Q(x.SelectedIndex >= 0 && x.SelectedIndex < x.Items.Count ? x.Items[x.SelectedIndex] : null) + " of " + string.Join(" | ", x.Items),
            TimePicker x => x.Time.ToString(@"hh\:mm"),
            DatePicker x => x.Date.ToString("yyyy-MM-dd"),
            ActivityIndicator x => x.IsRunning ? "(busy)" : null,
            Xamarin.Forms.Maps.Map x => string.Format(CultureInfo.InvariantCulture, "centre {0:0.####}, {1:0.####} within {2:0.#} mi", x.VisibleRegion.Center.Latitude,
                x.VisibleRegion.Center.Longitude, x.VisibleRegion.Radius.Meters / 1609.344) + string.Concat(x.Pins.Select(p => string.Format(CultureInfo.InvariantCulture,
                "\n  pin {0:0.####}, {1:0.####} {2}{3}", p.Position.Latitude, p.Position.Longitude, Q(p.Label), p.Address == null ? "" : " " + Q(p.Address)))),
            Image x => x.Source?.ToString(),
            Syncfusion.SfChart.XForms.SfChart x => string.Concat(x.Series.SelectMany(s => ((s.ItemsSource as IEnumerable) ?? new object[0]).Cast<object>()
                .Select(p => "\n  " + Prop(p, s.XBindingPath ?? "") + ": " + Prop(p, s.YBindingPath ?? "")))),
            _ => null
        };

        static bool Shows(Element e) =>
            Name(e) != null || Tappable(e) || e is Button || e is ImageButton || e is InputView || e is Switch || e is CheckBox
            || e is Picker || e is TimePicker || e is DatePicker || e is ListView || IsGrid(e) || e is Xamarin.Forms.Maps.Map;

        static string Line(Element e) =>
            (Name(e) ?? "-") + ": " + e.GetType().Name + (Value(e) is string v ? " " + v : "")
            + (Tappable(e) ? " (tap)" : "") + (e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "");

        static string TextOf(Element root) =>
            string.Join(" | ", Visible(root).Select(Value).Where(v => v != null));

        /* A list's or grid's rows in screen order: the item, and for a list its cell. */
        static List<(object Item, Cell Cell)> Rows(Element list)
        {
            if (list is ListView lv)
            {
                var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                // Every templated cell is read, not only those a scrolled list would show, so all
                // rows can be seen and selected at once without scrolling.
                return Enumerable.Range(0, cells.Count).Select(i => (cells[i].BindingContext, cells[i])).ToList();
            }
            var items = ((Prop(list, "ItemsSource") as IEnumerable) ?? new object[0]).Cast<object>();
            var group = (Prop(list, "GroupColumnDescriptions") as IEnumerable)?.Cast<object>().Select(g => Prop(g, "ColumnName") as string).FirstOrDefault();
            if (group != null) items = items.GroupBy(i => Prop(i, group)?.ToString()).SelectMany(g => g);
            return items.Select(i => (i, (Cell)null)).ToList();
        }

        static IEnumerable<object> Columns(Element grid) =>
            ((Prop(grid, "Columns") as IEnumerable) ?? new object[0]).Cast<object>().Where(c => !(Prop(c, "IsHidden") is true));

        static string Header(object column) =>
            ((Prop(column, "HeaderText") ?? Prop(column, "Title") ?? Prop(column, "MappingName") ?? Prop(column, "PropertyName")) as string)?.Replace("\n", " ");

        /* A grid cell as the grid shows it: its template filled with the row, else the row's value. */
        static Element CellView(object column, object item, Element grid)
        {
            if (!(Prop(column, "CellTemplate") is DataTemplate t)) return null;
            if (t is DataTemplateSelector s) t = s.SelectTemplate(item, grid);
            var content = t.CreateContent();
            var view = content is ViewCell vc ? vc.View : (Element)content;
            view.BindingContext = item;
            return view;
        }

        static string CellText(object column, object item, Element grid) =>
            CellView(column, item, grid) is Element v ? TextOf(v)
            : Q(Prop(item, (Prop(column, "MappingName") ?? Prop(column, "PropertyName")) as string ?? "")?.ToString());

        static string RowText(Element list, (object Item, Cell Cell) row) =>
            row.Cell != null
                ? row.Cell switch
                {
                    TextCell t => Q(t.Text) + (t.Detail != null ? " | " + Q(t.Detail) : ""),
                    SwitchCell s => Q(s.Text) + " " + (s.On ? "on" : "off"),
                    EntryCell x => Q(x.Label) + " " + Q(x.Text),
                    ViewCell v => string.Join(" | ", new[] { TextOf(v.View) }.Concat(v.ContextActions.Select(Value))),
                    _ => Q(row.Item?.ToString())
                }
                : IsGrid(list) ? string.Join(" | ", Columns(list).Select(c => CellText(c, row.Item, list)))
                : Q(row.Item?.ToString());

        /* The screen as text. Events since the last look (opened uris, crashes) come first. */
        public string Screen() => Look(() =>
        {
            var sb = new StringBuilder();
            foreach (var n in news) sb.AppendLine("-> " + n);
            news.Clear();
            if (!(Application.Current?.MainPage is Page main)) return sb.Append("(blank screen)").ToString();
            var page = Leaf(main);
            var chain = new List<Page>();
            Chain(main, chain);
            sb.AppendLine("== " + page.Title + " (" + page.GetType().Name + ")");
            if (chain.OfType<FlyoutPage>().FirstOrDefault() is FlyoutPage f && MenuList(f) is ListView menu)
                sb.AppendLine("menu: " + string.Join(" | ", Rows(menu).Select(r => RowText(menu, r))));
            foreach (var t in chain.OfType<TabbedPage>())
                sb.AppendLine("tabs: " + string.Join(" | ", t.Children.Select(c => c.Title + (c == t.CurrentPage ? "*" : ""))));
            foreach (var e in Visible(page).Skip(1).Where(Shows))
            {
                sb.AppendLine(Line(e));
                if (e is ListView || IsGrid(e))
                {
                    var rows = Rows(e);
                    if (IsGrid(e)) sb.AppendLine("  (" + string.Join(" | ", Columns(e).Select(Header)) + ")");
                    var selected = Prop(e, "SelectedItem");
                    var group = (Prop(e, "GroupColumnDescriptions") as IEnumerable)?.Cast<object>().Select(g => Prop(g, "ColumnName") as string).FirstOrDefault();
                    string last = null;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var g = group == null ? null : Prop(rows[i].Item, group)?.ToString();
                        if (g != last) sb.AppendLine("  " + group + ": " + (last = g));
                        sb.AppendLine("  " + (i + 1) + (rows[i].Item != null && rows[i].Item == selected ? "*" : ".") + " " + RowText(e, rows[i]));
                    }
                }
            }
            var toolbar = chain.SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0) sb.AppendLine("toolbar: " + string.Join(" ", toolbar.Select(Value)));
            foreach (var d in Dialogs) sb.AppendLine("-- " + d);
            return sb.ToString();
        });

        // ---- what a finger does ----

        /* A dialog on the screen takes every touch until it is answered. */
        void Touch()
        {
            if (Dialogs.Count > 0) throw new PhoneException("answer the " + Dialog.Kind + " first");
        }

        Element Find(string name, bool touch = true)
        {
            if (touch) Touch();
            var all = OnScreen().ToList();
            var e = all.FirstOrDefault(x => Name(x) == name)
                ?? all.FirstOrDefault(x => string.Equals(Name(x), name, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(x => string.Equals(Caption(x)?.Trim(), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new PhoneException("no \"" + name + "\" on the screen");
            if (touch && (e is VisualElement v && !v.IsEnabled || e is MenuItem m && !m.IsEnabled))
                throw new PhoneException("\"" + name + "\" is disabled");
            return e;
        }

        void Focus(VisualElement e)
        {
            if (focused == e) return;
            ((IElementController)focused)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            focused = e;
            ((IElementController)e)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /* Types text into an entry, editor or search bar (it replaces the text there). */
        public void Type(string name, string text) => Act(() =>
        {
            if (!(Find(name) is InputView x)) throw new PhoneException("can't type into \"" + name + "\"");
            Focus(x);
            // The whole text is set in one step, so TextChanged fires once, whereas typing on a
            // phone raises it for each keystroke.
            x.Text = text;
        });

        /* The keyboard's return key. */
        public void Enter(string name) => Act(() =>
        {
            switch (Find(name))
            {
                case Entry x: Focus(x); x.SendCompleted(); break;
                case Editor x: Focus(x); x.SendCompleted(); break;
                case SearchBar x: Focus(x); ((ISearchBarController)x).OnSearchButtonPressed(); break;
                default: throw new PhoneException("\"" + name + "\" has no keyboard");
            }
            Focus(null);
        });

        public void Tap(string name) => Act(() => TapOn(Find(name)));

        void TapOn(Element e)
        {
            switch (e)
            {
                // SendClicked raises only Clicked and runs the command. A real touch also raises
                // Pressed and Released, and those stay silent here.
                case Button b: Focus(null); b.SendClicked(); return;
                case ImageButton b: Focus(null); b.SendClicked(); return;
                case MenuItem m: Focus(null); ((IMenuItemController)m).Activate(); return;
                case InputView x: Focus(x); return;
                case Switch s: s.IsToggled = !s.IsToggled; return;
                case CheckBox c: c.IsChecked = !c.IsChecked; return;
            }
            for (var v = e as View; v != null; v = v.Parent as View)
            {
                var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count == 0) continue;
                Focus(null);
                // Every tap recogniser on the view fires on one tap, whatever its
                // NumberOfTapsRequired. A phone fires a double-tap recogniser only after two taps.
                foreach (var t in taps) t.SendTapped(v);
                return;
            }
            throw new PhoneException("nothing happens on a tap on " + (Name(e) ?? e.GetType().Name));
        }

        public void Toggle(string name) => Act(() =>
        {
            var e = Find(name);
            if (!(e is Switch || e is CheckBox)) throw new PhoneException("\"" + name + "\" is not a switch");
            TapOn(e);
        });

        /* Chooses an item (its text or number) in a picker, a time (14:30) or a date (2024-05-31). */
        public void Pick(string name, string item) => Act(() =>
        {
            switch (Find(name))
            {
                case Picker p:
                    int i = p.Items.IndexOf(p.Items.FirstOrDefault(x => string.Equals(x, item, StringComparison.OrdinalIgnoreCase)));
                    if (i < 0 && int.TryParse(item, out int n) && n >= 1 && n <= p.Items.Count) i = n - 1;
                    if (i < 0) throw new PhoneException("no \"" + item + "\" in " + name);
                    Focus(p);
                    p.SelectedIndex = i;
                    Focus(null);
                    break;
                // The time or date is set straight from the text, with no picker dialog and no
                // focus change. On a phone, the picker gains focus as its dialog opens.
                case TimePicker t: t.Time = TimeSpan.Parse(item, CultureInfo.InvariantCulture); break;
                case DatePicker d: d.Date = DateTime.Parse(item, CultureInfo.InvariantCulture); break;
                default: throw new PhoneException("\"" + name + "\" is not a picker");
            }
        });

        Element FindList(string list, bool touch = true)
        {
            if (touch) Touch();
            if (list != null && list != "-") return Find(list, touch);
            var lists = OnScreen().Where(e => e is ListView || IsGrid(e)).ToList();
            if (lists.Count != 1) throw new PhoneException(lists.Count == 0 ? "no list on the screen" : "which list? " + string.Join(", ", lists.Select(Name)));
            return lists[0];
        }

        static int FindRow(Element list, List<(object Item, Cell Cell)> rows, string row)
        {
            if (int.TryParse(row, out int n) && n >= 1 && n <= rows.Count) return n - 1;
            int i = rows.FindIndex(r => RowText(list, r).IndexOf(row, StringComparison.OrdinalIgnoreCase) >= 0);
            if (i < 0) throw new PhoneException("no row \"" + row + "\"");
            return i;
        }

        void SelectRow(Element list, string row)
        {
            var rows = Rows(list);
            int i = FindRow(list, rows, row);
            Focus(null);
            if (list is ListView lv)
                lv.NotifyRowTapped(i, null);
            else if (list.GetType().GetProperty("SelectedItem") is var p && p?.CanWrite == true)
                p.SetValue(list, rows[i].Item);
            else
                throw new PhoneException("rows of " + Name(list) + " can't be selected");
        }

        /* Taps a row of a list or grid (LIST: its name, or - or null for the only one; ROW: its number or a text in it). */
        public void Select(string list, string row) => Act(() => SelectRow(FindList(list), row));

        /* Taps a button (its name, text or column) in a row's template, or an item of its context menu. */
        public void TapInRow(string list, string row, string button) => Act(() =>
        {
            var e = FindList(list);
            var rows = Rows(e);
            var r = rows[FindRow(e, rows, row)];
            IEnumerable<Element> views = r.Cell is ViewCell vc ? Visible(vc.View).Concat(vc.ContextActions)
                : Columns(e).SelectMany(c =>
                {
                    var v = CellView(c, r.Item, e);
                    if (v == null) return new Element[0];
                    var all = Visible(v).ToList();
                    return string.Equals(Header(c), button, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Prop(c, "MappingName") as string, button, StringComparison.OrdinalIgnoreCase)
                        ? all.Where(x => x is Button || Tappable(x)) : all;
                });
            var list2 = views.ToList();
            var target = list2.FirstOrDefault(x => string.Equals(Name(x), button, StringComparison.OrdinalIgnoreCase))
                ?? list2.FirstOrDefault(x => string.Equals(Caption(x)?.Trim(), button, StringComparison.OrdinalIgnoreCase))
                ?? throw new PhoneException("no \"" + button + "\" in that row");
            if (target is VisualElement ve && !ve.IsEnabled) throw new PhoneException("\"" + button + "\" is disabled");
            TapOn(target);
        });

        /* Answers the first alert, sheet or fingerprint prompt with a button (its text or number; none: the only one). */
        public void Answer(string button = null) => Act(() => AnswerNow(button));

        void AnswerNow(string button)
        {
            var d = Dialog ?? throw new PhoneException("nothing to answer");
            var b = button == null ? (d.Buttons.Length == 1 ? d.Buttons[0] : throw new PhoneException("which button?"))
                : d.Buttons.FirstOrDefault(x => string.Equals(x, button, StringComparison.OrdinalIgnoreCase))
                ?? (int.TryParse(button, out int n) && n >= 1 && n <= d.Buttons.Length ? d.Buttons[n - 1] : throw new PhoneException("no button \"" + button + "\""));
            Dialogs.Remove(d);
            d.Answer(b);
        }

        /* The phone's back button. */
        public void Back() => Act(() =>
        {
            if (Dialogs.Count > 0) { AnswerNow(Dialog.Buttons.Last()); return; }
            Focus(null);
            if (!(Application.Current.MainPage?.SendBackButtonPressed() ?? false))
                news.Add("(nothing to go back to: a phone would leave the app)");
        });

        static ListView MenuList(FlyoutPage f) => f.Flyout == null ? null : Visible(f.Flyout).OfType<ListView>().FirstOrDefault();

        /* Opens the menu (a MasterDetailPage's master) and taps an item in it. */
        public void Menu(string item) => Act(() =>
        {
            var chain = new List<Page>();
            Chain(Application.Current.MainPage, chain);
            Touch();
            var f = chain.OfType<FlyoutPage>().FirstOrDefault() ?? throw new PhoneException("no menu on this screen");
            f.IsPresented = true;
            Refresh();
            if (item != null) SelectRow(MenuList(f) ?? throw new PhoneException("the menu has no list"), item);
        });

        public void Tab(string name) => Act(() =>
        {
            var chain = new List<Page>();
            Chain(Application.Current.MainPage, chain);
            Touch();
            var t = chain.OfType<TabbedPage>().LastOrDefault() ?? throw new PhoneException("no tabs on this screen");
            t.CurrentPage = t.Children.FirstOrDefault(c => string.Equals(c.Title, name, StringComparison.OrdinalIgnoreCase)) ?? throw new PhoneException("no tab \"" + name + "\"");
        });

        /* The GPS: a position the user sets, or none (location off). */
        public void Gps(double? latitude, double? longitude) => Act(() => Devices.SetPosition(latitude, longitude));

        /* Lets time pass, for timers. */
        public void Wait(TimeSpan time) { Thread.Sleep(time); WaitIdle(); }

        /* The text of a view on the screen (entry, label, button, picker's item ...). */
        public string Text(string name) => Look(() => Find(name, false) is var e && e is InputView x ? x.Text : Caption(e) ?? Value(e));

        /* The rows of a list or grid on the screen, as text. */
        public List<string> RowTexts(string list = null) => Look(() => { var e = FindList(list, false); return Rows(e).Select(r => RowText(e, r)).ToList(); });
    }
}

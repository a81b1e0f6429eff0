// Stands in for the Android renderers of Xamarin.Forms (Xamarin.Forms.Platform.Android): the
// visible page is printed as lines; what a person can act on gets a number [N].
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Xamarin.Forms.Platform.Android
{
    public static partial class Screen
    {
        /// <summary>What a number on the screen does.</summary>
        sealed class Target
        {
            public bool Enabled = true;
            public Action Tap, Check;
            public Action<string> Type;
            public Action<int> Pick;
            public object Row;
        }

        static List<Target> targets = new List<Target>();
        static StringBuilder sb;
        static List<Target> building;
        static string indent = "";
        static object openContext;
        /// <summary>
        /// Only the first 200 list rows are printed and given numbers, and the rest are only
        /// counted in a closing line. The Android ListView renderer shows every row, reached by
        /// scrolling.
        /// </summary>
        const int MaxRows = 200;
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ListView, Dictionary<object, Cell>> cells =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ListView, Dictionary<object, Cell>>();

        /// <summary>The screen as it is now (rendering it renumbers the items).</summary>
        public static string Text
        {
            get
            {
                sb = new StringBuilder();
                building = new List<Target>();
                indent = "";
                try { Render(); }
                catch (Exception e) { Line("! screen: " + e.GetType().Name + ": " + e.Message); }
                targets = building;
                return sb.ToString().TrimEnd();
            }
        }

        static void Line(string s) => sb.Append(indent).AppendLine(s);

        static void Num(string s, Target t, VisualElement v = null)
        {
            if (v != null && !IsEnabled(v)) t.Enabled = false;
            if (!t.Enabled) s += " (disabled)";
            building.Add(t);
            Line("[" + building.Count + "] " + s);
        }

        static bool IsEnabled(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement ve && !ve.IsEnabled) return false;
            return true;
        }

        static void Render()
        {
            if (note != null) Line("! " + note);
            var p = Top;
            if (p == null) { Line("(no app)"); return; }
            NavigationPage np = null;
            var path = new List<Page>();
            while (true)
            {
                path.Add(p);
                if (p is FlyoutPage f) p = f.IsPresented ? f.Flyout : f.Detail;
                else if (p is NavigationPage n) { np = n; p = n.CurrentPage; }
                else if (p is IPageContainer<Page> c && c.CurrentPage != null) p = c.CurrentPage;
                else break;
            }
            Line("# " + (string.IsNullOrEmpty(p.Title) ? "" : p.Title + " ") + "[" + p.GetType().Name + "]"
                 + (path.OfType<FlyoutPage>().Any(f => f.IsPresented) ? " (menu open)" : "") + (p.IsBusy ? " (busy)" : ""));
            if (np != null && np.CurrentPage == p && NavigationPage.GetHasNavigationBar(p))
            {
                if (np.StackDepth > 1 && NavigationPage.GetHasBackButton(p))
                    Num("<- (bar)", new Target { Tap = () => np.PopAsync() });
                foreach (var ti in path.SelectMany(x => x.ToolbarItems))
                {
                    var item = ti;
                    var icon = ImageName(item.IconImageSource);
                    Num("toolbar: " + (string.IsNullOrEmpty(item.Text) ? "(" + icon + ")" : item.Text + (icon.Length > 0 ? " (" + icon + ")" : "")),
                        new Target { Tap = () => ((IMenuItemController)item).Activate(), Enabled = item.IsEnabled });
                }
            }
            if (p is ContentPage cp) Walk(cp.Content, false);
            foreach (var o in Overlays.ToList())
                try { foreach (var l in o() ?? Enumerable.Empty<string>()) Line(l); }
                catch (Exception e) { Line("! overlay: " + e.Message); }
            foreach (var d in dialogs)
            {
                Line("== " + (d.Title ?? "") + " ==");
                if (!string.IsNullOrEmpty(d.Message)) Line(OneLine(d.Message));
                if (d.TakesText) Line("(answer TEXT) \"" + d.Text + "\"");
                for (int i = 0; i < d.Buttons.Count; i++) Line("  " + (i + 1) + ") " + d.Buttons[i]);
                var answers = (d.Accept != null ? "(yes) " + d.Accept + "  " : "") + (d.Cancel != null ? "(no) " + d.Cancel : "");
                if (answers.Length > 0) Line(answers.TrimEnd());
            }
        }

        static string OneLine(string s) => (s ?? "").Replace("\r", "").Replace("\n", " / ").Trim();

        static string ImageName(ImageSource s)
        {
            switch (s)
            {
                case null: return "";
                case FileImageSource f: return f.File ?? "";
                case UriImageSource u: return u.Uri?.ToString() ?? "";
                default: return "image";
            }
        }

        static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        static void SendTaps(View v)
        {
            foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v);
        }

        static PropertyInfo Prop(object o, string name, Type type = null)
        {
            var p = o.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            return p != null && (type == null || type.IsAssignableFrom(p.PropertyType)) ? p : null;
        }

        static string LabelText(Label l) =>
            OneLine(l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text);

        static string ButtonText(Button b)
        {
            if (!string.IsNullOrEmpty(b.Text)) return OneLine(b.Text);
            var src = b.ImageSource ?? Prop(b, "Source", typeof(ImageSource))?.GetValue(b) as ImageSource;
            return "(" + ImageName(src) + ")";
        }

        static void Walk(Element e, bool actOnly)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) return;
            try { WalkInner(e, actOnly); }
            catch (Exception x) { Line("! " + e.GetType().Name + ": " + x.Message); }
        }

        static void WalkInner(Element e, bool actOnly)
        {
            var v = e as View;
            var checkProp = v == null ? null : Prop(v, "Checked", typeof(bool));
            switch (e)
            {
                case Label l:
                    var text = LabelText(l);
                    if (Tappable(l)) Num("tap: " + text, new Target { Tap = () => SendTaps(l) }, l);
                    else if (!actOnly && text.Length > 0) Line(text);
                    return;
                case Button b:
                    Num("button: " + ButtonText(b), new Target { Tap = b.SendClicked }, b);
                    return;
                case Entry en:
                    // Typing sets the whole text at once and then raises Completed, through a
                    // public InvokeCompleted if the entry type has one. On Android the text
                    // changes with each key, and Completed comes only when the keyboard's action
                    // key is pressed.
                    Num((en.IsPassword ? "password" : "entry") + Placeholder(en.Placeholder) + ": \""
                        + (en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text) + "\"",
                        new Target { Type = s => { en.Text = s; Completed(en); } }, en);
                    return;
                case Editor ed:
                    // Completed is raised as soon as the new text is set. On Android an Editor
                    // raises it only when the user finishes editing and the editor loses focus.
                    Num("editor" + Placeholder(ed.Placeholder) + ": \"" + OneLine(ed.Text) + "\"",
                        new Target { Type = s => { ed.Text = s; ed.SendCompleted(); } }, ed);
                    return;
                case SearchBar sbar:
                    // Setting the text here also presses the search button at once. On Android,
                    // typing into a SearchBar runs the search only when the keyboard's search key
                    // is pressed.
                    Num("search" + Placeholder(sbar.Placeholder) + ": \"" + sbar.Text + "\"",
                        new Target { Type = s => { sbar.Text = s; sbar.OnSearchButtonPressed(); } }, sbar);
                    return;
                case Switch sw:
                    Num("switch: " + (sw.IsToggled ? "on" : "off"), new Target { Check = () => sw.IsToggled = !sw.IsToggled, Tap = () => sw.IsToggled = !sw.IsToggled }, sw);
                    return;
                case CheckBox cb:
                    Num("check: [" + (cb.IsChecked ? "x" : " ") + "]", new Target { Check = () => cb.IsChecked = !cb.IsChecked, Tap = () => cb.IsChecked = !cb.IsChecked }, cb);
                    return;
                case Picker pk:
                    var items = pk.Items.Select((s, i) => i + " " + s);
                    Num("picker" + Placeholder(pk.Title) + ": " + (pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : "-")
                        + " {" + string.Join(" | ", items) + "}", new Target { Pick = k => pk.SelectedIndex = k }, pk);
                    return;
                case ListView lv:
                    Rows(lv, actOnly);
                    return;
                case Image img:
                    if (Tappable(img)) Num("image: " + ImageName(img.Source), new Target { Tap = () => SendTaps(img) }, img);
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning && !actOnly) Line("(loading...)");
                    return;
                case ProgressBar pb:
                    if (!actOnly) Line("progress " + Math.Round(pb.Progress * 100) + "%");
                    return;
            }
            if (v != null && checkProp != null)
            {
                // A check box of another toolkit (a bool Checked, maybe DefaultText): settable, or toggled by its tap.
                var label = Prop(v, "DefaultText")?.GetValue(v) as string ?? Summary(v);
                Action toggle = checkProp.CanWrite && checkProp.GetSetMethod() != null
                    ? () => checkProp.SetValue(v, !(bool)checkProp.GetValue(v))
                    : Tappable(v) ? () => SendTaps(v) : (Action)null;
                Num("check: [" + ((bool)checkProp.GetValue(v) ? "x" : " ") + "] " + label, new Target { Check = toggle, Tap = toggle }, v);
                return;
            }
            var selProp = v == null ? null : Prop(v, "SelectedIndex", typeof(int));
            if (selProp != null && selProp.CanWrite && Prop(v, "ItemsSource")?.GetValue(v) is IEnumerable choices)
            {
                // A radio group of another toolkit: SelectedIndex over ItemsSource.
                int sel = (int)selProp.GetValue(v), i = 0;
                var list = choices.Cast<object>().Select(o => (i == sel ? "(x) " : "") + i++ + " " + o);
                Num("choice: {" + string.Join(" | ", list) + "}", new Target { Pick = k => selProp.SetValue(v, k) }, v);
                return;
            }
            var children = e.LogicalChildren.OfType<Element>().ToList();
            if (e is Grid) children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList();
            if (v != null && Tappable(v))
            {
                Num("tap: " + Summary(v), new Target { Tap = () => SendTaps(v) }, v);
                actOnly = true;
            }
            else if (v != null && children.Count == 0 && !(v is Layout) && !(v is BoxView) && !actOnly)
            {
                Line("(" + v.GetType().Name + ")");
                return;
            }
            foreach (var c in children) Walk(c, actOnly);
        }

        static string Placeholder(string p) => string.IsNullOrEmpty(p) ? "" : " (" + p + ")";

        static void Completed(Entry en)
        {
            var m = en.GetType().GetMethod("InvokeCompleted", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (m != null) m.Invoke(en, null); else en.SendCompleted();
        }

        /// <summary>The texts a view shows, in layout order, on one line.</summary>
        static string Summary(Element e)
        {
            var parts = new List<string>();
            Texts(e, parts);
            return string.Join(" | ", parts.Where(s => !string.IsNullOrEmpty(s)));
        }

        static void Texts(Element e, List<string> parts)
        {
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) return;
            switch (e)
            {
                case Label l: parts.Add(LabelText(l)); return;
                case Button b: parts.Add(ButtonText(b)); return;
                case InputView iv when !(iv is Entry en && en.IsPassword): parts.Add(OneLine(iv.Text)); return;
                case Image img: var name = ImageName(img.Source); if (name.Length > 0) parts.Add("(" + name + ")"); return;
                case ProgressBar pb: parts.Add(Math.Round(pb.Progress * 100) + "%"); return;
                case Switch sw: parts.Add(sw.IsToggled ? "on" : "off"); return;
                case CheckBox cb: parts.Add(cb.IsChecked ? "[x]" : "[ ]"); return;
            }
            var children = e.LogicalChildren.OfType<Element>();
            if (e is Grid) children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
            foreach (var c in children) Texts(c, parts);
        }

        static string CellText(Cell c)
        {
            switch (c)
            {
                case null: return "";
                case SwitchCell s: return OneLine(s.Text) + ": " + (s.On ? "on" : "off");
                case EntryCell en: return OneLine(en.Label) + ": \"" + en.Text + "\"";
                case TextCell t: return OneLine(t.Text) + (string.IsNullOrEmpty(t.Detail) ? "" : " - " + OneLine(t.Detail));
                case ViewCell vc: return Summary(vc.View);
                default: return c.GetType().Name;
            }
        }

        static void Rows(ListView lv, bool actOnly)
        {
            if (lv.HeaderElement != null) Walk(lv.HeaderElement, actOnly);
            if (lv.IsRefreshing) Line("(refreshing...)");
            else if (lv.IsPullToRefreshEnabled && lv.RefreshAllowed)
                Num("refresh list", new Target { Tap = lv.BeginRefresh }, lv);
            var til = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            // A recycling list makes a new cell on each access: keep one per item while it is listed.
            var old = lv.CachingStrategy == ListViewCachingStrategy.RecycleElement ? cells.GetOrCreateValue(lv) : null;
            var cache = old == null ? null : new Dictionary<object, Cell>();
            if (cache != null) cells.AddOrUpdate(lv, cache);
            Func<ITemplatedItemsList<Cell>, int, Cell> get = (l, i) =>
            {
                if (cache == null) return l[i];
                var item = l.ListProxy[i];
                if (item == null) return l[i];
                if (!cache.TryGetValue(item, out var c) && !old.TryGetValue(item, out c)) c = l[i];
                return cache[item] = c;
            };
            int shown = 0, total = 0;
            if (lv.IsGroupingEnabled)
            {
                for (int g = 0; g < til.Count; g++)
                {
                    var grp = til.GetGroup(g);
                    var head = CellText(grp.HeaderContent);
                    Line("-- " + (string.IsNullOrEmpty(head) ? grp.Name : head));
                    for (int i = 0; i < grp.Count; i++, total++)
                        if (shown++ < MaxRows) Row(lv, g, i, get(grp, i));
                }
            }
            else
                for (int i = 0; i < til.Count; i++, total++)
                    if (shown++ < MaxRows) Row(lv, -1, i, get(til, i));
            if (total > MaxRows) Line("(" + (total - MaxRows) + " more rows)");
            if (lv.FooterElement != null) Walk(lv.FooterElement, actOnly);
        }

        static void Row(ListView lv, int g, int i, Cell cell)
        {
            var t = new Target { Row = cell.BindingContext ?? cell, Enabled = cell.IsEnabled && IsEnabled(lv) };
            t.Tap = () => { if (g < 0) lv.NotifyRowTapped(i, cell); else lv.NotifyRowTapped(g, i, cell); };
            if (cell is SwitchCell s) t.Check = () => s.On = !s.On;
            if (cell is EntryCell ec) t.Type = x => { ec.Text = x; ec.SendCompleted(); };
            var sel = lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext);
            Num("row: " + (sel ? "* " : "") + CellText(cell) + (cell.ContextActions.Count > 0 ? " (+context)" : ""), t);
            var old = indent;
            indent += "  ";
            if (cell is ViewCell vc) Walk(vc.View, true);
            if (openContext != null && Equals(openContext, cell.BindingContext ?? cell))
                foreach (var mi in cell.ContextActions.ToList())
                    Num("~ " + mi.Text, new Target { Tap = () => ((IMenuItemController)mi).Activate(), Enabled = mi.IsEnabled });
            indent = old;
        }
    }
}

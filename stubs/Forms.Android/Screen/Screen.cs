// Stands in for the Android platform of Xamarin.Forms (Xamarin.Forms.Platform.Android): the modal
// stack, page appearing/disappearing, the alert/action sheet/prompt dialogs and the back key.
// Its renderers are ScreenRender.cs: the page is printed as text instead of drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A dialog on the screen: an alert, an action sheet, a prompt, or one of another stand-in.</summary>
    public class ScreenDialog
    {
        public string Title, Message, Accept, Cancel;
        /// <summary>Choices, answered with `answer K` (1-based) or `answer TEXT`.</summary>
        public List<string> Buttons = new List<string>();
        /// <summary>A prompt: `answer TEXT` gives the text; Text holds the initial value.</summary>
        public bool TakesText;
        public string Text;
        /// <summary>Called once with (accepted, answer): yes → (true, Accept or Text); no → (false, Cancel); a choice → (true, its text).</summary>
        public Action<bool, string> Done;
    }

    public static partial class Screen
    {
        public static Application App { get; private set; }
        /// <summary>How long the queue must stay idle before a command counts as done.</summary>
        public static int SettleMs = 250;
        /// <summary>`key NAME`: the Android side sends the key to its activity.</summary>
        public static Action<string> KeyHandler;
        /// <summary>`result TEXT` (TEXT) and `cancel` (null): the answer of an external activity.</summary>
        public static Action<string> ActivityResultHandler;
        /// <summary>`back`: the activity's OnBackPressed when set; else DefaultBack().</summary>
        public static Action BackHandler;
        /// <summary>Other stand-ins add lines to the screen here (e.g. a loading text).</summary>
        public static readonly List<Func<IEnumerable<string>>> Overlays = new List<Func<IEnumerable<string>>>();
        public static bool Quit;

        static readonly List<ScreenDialog> dialogs = new List<ScreenDialog>();

        static ModalNavigation nav = new ModalNavigation();
        static List<Page> visible = new List<Page>();
        static bool syncing, dirty, subscribed;
        /// <summary>Modal pushes and pops whose animation is running: the pages' Appearing waits for its end, as on Android.</summary>
        static int animating;
        public static int AnimationMs = 200;
        static readonly object subscriber = new object();

        /// <summary>Forms.Init: the platform services of the Android platform, on the calling (main) thread.</summary>
        public static void InitPlatform()
        {
            MainLoop.Attach();
            Device.PlatformServices = new ScreenPlatformServices();
            Device.Info = new ScreenDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, ScreenSystemResources>();
            DependencyService.Register<IDeserializer, ScreenDeserializer>();
            MainLoop.AfterEach = Sync;
            MainLoop.OnError = e => { Console.Error.WriteLine("! " + e); Note(e.GetType().Name + ": " + e.Message); };
            if (subscribed) return;
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) => ShowDialog(new ScreenDialog
            {
                Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel,
                Done = (ok, t) => a.SetResult(ok && a.Accept != null)
            }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (p, a) =>
            {
                var d = new ScreenDialog { Title = a.Title, Cancel = a.Cancel, Done = (ok, t) => a.SetResult(t) };
                d.Buttons.AddRange((a.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null));
                if (a.Destruction != null) d.Buttons.Add(a.Destruction);
                ShowDialog(d);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (p, a) => ShowDialog(new ScreenDialog
            {
                Title = a.Title, Message = a.Message, Accept = a.Accept, Cancel = a.Cancel, TakesText = true,
                Text = a.InitialValue ?? "", Done = (ok, t) => a.SetResult(ok ? t : null)
            }));
        }

        /// <summary>LoadApplication: the app's pages go on the screen (they appear once the queue runs).</summary>
        public static void Load(Application app)
        {
            if (!(Device.PlatformServices is ScreenPlatformServices)) InitPlatform();
            if (App != null) App.PropertyChanged -= AppChanged;
            App = app;
            Application.Current = app;
            Quit = false;
            dialogs.Clear();
            nav = new ModalNavigation();
            animating = 0;
            app.NavigationProxy.Inner = nav;
            app.PropertyChanged += AppChanged;
            MainLoop.Post(Sync);
        }

        static void AppChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Application.MainPage)) return;
            nav.Modals.Clear();
            Sync();
        }

        static void ShowDialog(ScreenDialog d) => OnMain(() => dialogs.Add(d));

        static void OnMain(Action a)
        {
            if (MainLoop.IsMainThread) a(); else MainLoop.Post(a);
        }

        /// <summary>The page on top: the last modal, else the main page.</summary>
        public static Page Top => nav.Modals.LastOrDefault() ?? App?.MainPage;

        static void Collect(Page p, List<Page> chain)
        {
            if (p == null) return;
            chain.Add(p);
            if (p is FlyoutPage f) { Collect(f.Flyout, chain); Collect(f.Detail, chain); }
            else if (p is IPageContainer<Page> c) Collect(c.CurrentPage, chain);
        }

        /// <summary>Sends Disappearing/Appearing when the pages on screen change, and enables the platform for them.</summary>
        static void Sync()
        {
            if (App == null || animating > 0) return;
            if (syncing) { dirty = true; return; }
            syncing = true;
            try
            {
                for (int i = 0; i < 20; i++)
                {
                    dirty = false;
                    var chain = new List<Page>();
                    Collect(Top, chain);
                    foreach (var p in chain) if (!p.IsPlatformEnabled) p.IsPlatformEnabled = true;
                    var gone = visible.Where(p => !chain.Contains(p)).Reverse().ToList();
                    var fresh = chain.Where(p => !visible.Contains(p)).ToList();
                    visible = chain;
                    if (gone.Count == 0 && fresh.Count == 0 && !dirty) break;
                    foreach (var p in gone) Safe(p.SendDisappearing);
                    foreach (var p in fresh) Safe(p.SendAppearing);
                }
            }
            finally { syncing = false; }
        }

        static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { MainLoop.OnError(e); }
        }

        /// <summary>The hardware back key as Android handles it: the top modal (closed if it does not handle it), an open drawer (closed), else the main page.</summary>
        public static bool DefaultBack()
        {
            var top = nav.Modals.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed()) App.NavigationProxy.PopModalAsync();
                return true;
            }
            var f = FindFlyout(App?.MainPage);
            if (f != null && f.IsPresented)
            {
                // The drawer closes first, as the flyout renderer does.
                if (!f.Flyout.SendBackButtonPressed()) f.IsPresented = false;
                return true;
            }
            return App?.MainPage?.SendBackButtonPressed() ?? false;
        }

        static string note;
        /// <summary>A one-line notice shown at the top of the next rendering.</summary>
        public static void Note(string text) => note = note == null ? text : note + "; " + text;

        /// <summary>Runs one command, lets the app settle, and returns the new screen.</summary>
        public static string Run(string command)
        {
            if (!MainLoop.IsMainThread) MainLoop.Attach();
            note = null;
            MainLoop.Invoke(() => Exec((command ?? "").Trim()));
            if (!Quit) MainLoop.Pump(SettleMs);
            return Text;
        }

        /// <summary>Runs the app until the screen shows the text; false after the timeout.</summary>
        public static bool WaitFor(string text, TimeSpan timeout)
        {
            if (!MainLoop.IsMainThread) MainLoop.Attach();
            var sw = Stopwatch.StartNew();
            long seen = -1000;
            while (true)
            {
                bool ran = false;
                while (MainLoop.RunOne()) ran = true;
                if ((ran || sw.ElapsedMilliseconds - seen > 500) && Text.Contains(text)) return true;
                if (ran || sw.ElapsedMilliseconds - seen > 500) seen = sw.ElapsedMilliseconds;
                if (sw.Elapsed > timeout) return false;
                MainLoop.WaitWork(50);
            }
        }

        /// <summary>The console: prints the screen, reads commands until quit or end of input; reprints when the app changes the screen by itself.</summary>
        public static void RunConsole(System.IO.TextReader input, System.IO.TextWriter output)
        {
            MainLoop.Attach();
            MainLoop.Pump(SettleMs);
            var last = Text;
            output.WriteLine(last);
            var lines = new System.Collections.Concurrent.BlockingCollection<string>();
            new System.Threading.Thread(() =>
            {
                string l;
                while ((l = input.ReadLine()) != null) lines.Add(l);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!Quit && !ScreenPlatformServices.QuitRequested)
            {
                if (lines.TryTake(out var line, 50))
                {
                    last = Run(line);
                    if (!Quit) output.WriteLine(Environment.NewLine + last);
                }
                else if (lines.IsCompleted) break;
                else if (MainLoop.RunOne())
                {
                    MainLoop.Pump(SettleMs);
                    var t = Text;
                    if (t != last) output.WriteLine(Environment.NewLine + (last = t));
                }
            }
        }

        static void Exec(string command)
        {
            int sp = command.IndexOf(' ');
            var verb = (sp < 0 ? command : command.Substring(0, sp)).ToLowerInvariant();
            var rest = sp < 0 ? "" : command.Substring(sp + 1).Trim();
            var d = dialogs.LastOrDefault();
            switch (verb)
            {
                case "": case "show": return;
                case "quit": Quit = true; return;
                case "yes": case "no": case "answer":
                    if (d == null) { Note("no dialog is open"); return; }
                    Answer(d, verb, rest);
                    return;
                case "back":
                    if (d != null) { Answer(d, "no", ""); return; }
                    if (BackHandler != null) BackHandler();
                    else if (!DefaultBack()) Note("back: the app goes to the background");
                    return;
                case "key":
                    if (KeyHandler != null) KeyHandler(rest); else Note("no key handler");
                    return;
                case "result": case "cancel":
                    if (ActivityResultHandler != null) ActivityResultHandler(verb == "cancel" ? null : rest);
                    else Note("no activity is waiting for a result");
                    return;
                case "wait":
                    if (!WaitFor(rest, TimeSpan.FromSeconds(30))) Note("not seen: " + rest);
                    return;
            }
            if (d != null) { Note("a dialog is open: yes / no / answer"); return; }
            if (verb == "menu")
            {
                var f = FindFlyout(Top);
                if (f == null) Note("no menu here"); else f.IsPresented = !f.IsPresented;
                return;
            }
            var args = rest.Split(new[] { ' ' }, 2);
            if (!int.TryParse(args[0], out int n) || n < 1 || n > targets.Count) { Note("? " + command); return; }
            var t = targets[n - 1];
            var arg = args.Length > 1 ? args[1] : "";
            if (!t.Enabled && verb != "context") { Note(n + " is disabled"); return; }
            if (verb == "tap" && t.Tap != null) t.Tap();
            else if (verb == "type" && t.Type != null) t.Type(arg);
            else if (verb == "pick" && t.Pick != null && int.TryParse(arg, out int k)) t.Pick(k);
            else if (verb == "check" && (t.Check ?? t.Tap) != null) (t.Check ?? t.Tap)();
            else if (verb == "context" && t.Row != null) openContext = t.Row;
            else { Note("? " + command); return; }
            if (verb != "context") openContext = null;
        }

        static void Answer(ScreenDialog d, string verb, string text)
        {
            bool ok; string value;
            int.TryParse(text, out int k);
            if (verb == "no" || (verb == "answer" && !d.TakesText && text == d.Cancel && !d.Buttons.Contains(text))) { ok = false; value = d.Cancel; }
            else if (d.TakesText) { ok = true; value = verb == "answer" ? text : d.Text; }
            else if (verb == "yes" || text == d.Accept)
            {
                if (d.Accept == null && d.Buttons.Count > 0) { Note("choose: answer K"); return; }
                ok = d.Accept != null; value = d.Accept ?? d.Cancel;
            }
            else if (k >= 1 && k <= d.Buttons.Count) { ok = true; value = d.Buttons[k - 1]; }
            else
            {
                value = d.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
                if (value == null) { Note("no such answer: " + text); return; }
                ok = true;
            }
            dialogs.Remove(d);
            d.Done?.Invoke(ok, value);
        }

        static FlyoutPage FindFlyout(Page p)
        {
            while (p != null && !(p is FlyoutPage))
                p = (p as IPageContainer<Page>)?.CurrentPage;
            return (FlyoutPage)p;
        }

        /// <summary>The modal stack behind Application.NavigationProxy, as the Android platform keeps it.</summary>
        sealed class ModalNavigation : INavigation
        {
            public readonly List<Page> Modals = new List<Page>();
            public IReadOnlyList<Page> ModalStack => Modals;
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
            public Task PushModalAsync(Page modal, bool animated)
            {
                Modals.Add(modal);
                return Transition(animated);
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);
            public async Task<Page> PopModalAsync(bool animated)
            {
                if (Modals.Count == 0) return null;
                var p = Modals[Modals.Count - 1];
                Modals.RemoveAt(Modals.Count - 1);
                await Transition(animated);
                return p;
            }

            static Task Transition(bool animated)
            {
                if (!animated)
                {
                    Sync();
                    return Task.CompletedTask;
                }
                animating++;
                var done = new TaskCompletionSource<bool>();
                Device.StartTimer(TimeSpan.FromMilliseconds(AnimationMs), () =>
                {
                    animating--;
                    Sync();
                    done.SetResult(true);
                    return false;
                });
                return done.Task;
            }

            static Exception Global() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            public void InsertPageBefore(Page page, Page before) => throw Global();
            public Task<Page> PopAsync() => throw Global();
            public Task<Page> PopAsync(bool animated) => throw Global();
            public Task PopToRootAsync() => throw Global();
            public Task PopToRootAsync(bool animated) => throw Global();
            public Task PushAsync(Page page) => throw Global();
            public Task PushAsync(Page page, bool animated) => throw Global();
            public void RemovePage(Page page) => throw Global();
        }
    }
}

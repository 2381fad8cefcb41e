// Stand-in for the Android device that runs NortetecDroid (005), as plain text: it starts the
// MainLauncher activity, follows StartActivity, runs the activity lifecycle and the main thread's
// Looper, prints the current page (its type and its visible elements that have an x:Name, a text or, for an
// unnamed button, a Clicked handler; a map's marker titles; a list's rows; a carousel's images) and open dialogs
// after each change, and takes touches from standard input:
//   tap NAME (or its text, an unnamed button's Clicked handler, an unnamed element's type) | type NAME TEXT | back | marker N | select LIST-or-CarouselView N | answer BUTTON | sleep | resume | show | quit
// Setting: NORTETEC_APP_HOME, the app's private folder (HOME; SpecialFolder.Personal is its
// Documents), default ~/.nortetec-droid.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Gms.Maps;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidSwitch = Android.Widget.Switch;
using Dialog = Xamarin.Forms.Platform.Android.Dialog;

namespace NortetecDroidHost
{
    public class Host
    {
        private readonly List<Activity> _activities = new List<Activity>();
        private readonly TextWriter _out;
        private string _lastScreen;

        public Host(TextWriter output)
        {
            _out = output;
        }

        public bool Closed { get; private set; }

        public static int Main()
        {
            var home = Environment.GetEnvironmentVariable("NORTETEC_APP_HOME")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nortetec-droid");
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);

            var host = new Host(Console.Out);
            host.Start();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    var command = line;
                    Looper.MainLooper.Post(() => host.Execute(command));
                }
                Looper.MainLooper.Post(() => host.Closed = true);
            }) { IsBackground = true }.Start();
            host.Run();
            return 0;
        }

        /// <summary>Prepares the main thread and launches the activity marked MainLauncher.</summary>
        public void Start()
        {
            Looper.PrepareMainLooper();
            Activity.Started += activity => _activities.Add(activity);
            Activity.Finished += activity =>
            {
                _activities.Remove(activity);
                Closed |= _activities.Count == 0;
            };
            var launcher = typeof(Nortetec.Droid.SplashActivity).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity.Launch(launcher);
        }

        /// <summary>Runs the main thread, printing the screen when it changes, until the app closes.</summary>
        public void Run()
        {
            while (!Closed)
            {
                Looper.MainLooper.RunPending(TimeSpan.FromMilliseconds(50));
                var screen = Screen();
                if (screen != _lastScreen)
                {
                    _lastScreen = screen;
                    _out.Write(screen);
                }
            }
            if (_activities.Count == 0)
            {
                _out.WriteLine("(app closed)");
            }
        }

        public Activity CurrentActivity => _activities.LastOrDefault();

        public static Page CurrentPage
        {
            get
            {
                var page = Application.Current?.MainPage;
                if (page == null) return null;
                if (page.Navigation.ModalStack.Count > 0) page = page.Navigation.ModalStack.Last();
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        public void Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            var rest = line.Trim().Substring(parts[0].Length).Trim();
            try
            {
                switch (parts[0])
                {
                    case "show": _out.Write(_lastScreen = Screen()); break;
                    case "back": CurrentActivity?.OnBackPressed(); break;
                    case "sleep": CurrentActivity?.PerformStop(); break;
                    case "resume": CurrentActivity?.PerformRestart(); break;
                    case "answer": Answer(rest); break;
                    case "tap": Tap(Find(rest)); break;
                    case "type": Type(Find(parts[1]), parts.Length > 2 ? parts[2] : ""); break;
                    case "marker": Marker(int.Parse(parts[1])); break;
                    case "select" when Find(parts[1]) is CarouselView carousel: carousel.Position = int.Parse(parts[2]) - 1; break;   // a swipe to the N-th item
                    case "select": Select(Find(parts[1]) as ListView ?? throw new InvalidOperationException("not a list"), int.Parse(parts[2])); break;
                    default: _out.WriteLine("? commands: tap NAME, type NAME TEXT, back, marker N, select LIST N, answer BUTTON, sleep, resume, show, quit"); break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException || e is FormatException)
            {
                _out.WriteLine("? " + e.Message);
            }
        }

        private static void Answer(string button)
        {
            var dialog = Platform.Dialogs.FirstOrDefault() ?? throw new InvalidOperationException("no dialog is open");
            dialog.Answer(dialog.Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("no button " + button));
        }

        /// <summary>A touch on the element: a button clicks, a switch toggles, else the nearest tap gesture (its own, inside it, or around it) fires.</summary>
        private static void Tap(VisualElement element)
        {
            if (element is Button button)
            {
                ((IButtonController)button).SendClicked();
                return;
            }
            if (Platform.GetRenderer(element) is ViewRenderer<Nortetec.Controls.CustomSwitch, AndroidSwitch> switchRenderer)
            {
                switchRenderer.Control.Checked = !switchRenderer.Control.Checked;
                return;
            }
            if (element is Switch @switch)
            {
                @switch.IsToggled = !@switch.IsToggled;
                return;
            }
            if (element is InputView)
            {
                Focus(element);
                return;
            }
            var target = Descendants(element).Where(IsShown).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
            for (var parent = element as Element; target == null && parent != null; parent = parent.Parent)
            {
                if (parent is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) target = view;
            }
            if (target == null) throw new InvalidOperationException("nothing to tap there");
            target.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(target);
        }

        private static VisualElement _focused;

        /// <summary>The field takes the keyboard's focus from the one that had it.</summary>
        private static void Focus(VisualElement element)
        {
            if (_focused == element) return;
            ((IElementController)_focused)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = element;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>A touch on the N-th row of a list: it becomes the selected item.</summary>
        private static void Select(ListView list, int number) => list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(number - 1);

        private static void Type(VisualElement element, string text)
        {
            Focus(element);
            switch (element)
            {
                case Entry entry: entry.Text = text; break;
                case Editor editor: editor.Text = text; break;
                default: throw new InvalidOperationException("not a text field");
            }
        }

        private static void Marker(int number)
        {
            var map = NativeMap(CurrentPage) ?? throw new InvalidOperationException("no map on this page");
            map.ClickMarker(map.Markers[number - 1]);
        }

        /// <summary>The element on screen with that name, else with that text, else an unnamed one of that type; of several, the last, which lies on top.</summary>
        private static VisualElement Find(string name)
        {
            var shown = Shown(CurrentPage).ToList();
            return (shown.LastOrDefault(e => e.Name == name).Element ?? shown.LastOrDefault(e => e.Text?.Replace("\n", " ") == name).Element
                    ?? shown.LastOrDefault(e => e.Name == null && e.Element.GetType().Name == name).Element) as VisualElement
                ?? throw new ArgumentException("no visible element " + name);
        }

        /// <summary>The page type, then each element on screen: name, type and text; then the open dialogs.</summary>
        public static string Screen()
        {
            var page = CurrentPage;
            var lines = new List<string> { "== " + (page == null ? "(no page)" : page.GetType().FullName) };
            if (Nortetec.Droid.MainActivity.Instance?.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn) == true) lines.Add("  (screen kept on)");
            foreach (var (element, name, text) in Shown(page))
            {
                lines.Add("  " + (name == null ? "" : name + " ") + "[" + element.GetType().Name + "]" + (string.IsNullOrEmpty(text) ? "" : ": " + text.Replace("\n", " ")));
            }
            foreach (Dialog dialog in Platform.Dialogs)
            {
                lines.Add("  ! " + string.Join(" | ", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrEmpty(t)))
                    + "  " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")));
            }
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        private static string Text(Element element)
        {
            switch (element)
            {
                case Label label: return label.FormattedText?.ToString() ?? label.Text;
                case Switch @switch: return Platform.GetRenderer(@switch) is ViewRenderer<Nortetec.Controls.CustomSwitch, AndroidSwitch> shown
                    ? (shown.Control.Checked ? shown.Control.TextOn : shown.Control.TextOff) : @switch.IsToggled ? "on" : "off";
                case Xamarin.Forms.Maps.Map map:
                    var markers = NativeMap(map)?.Markers ?? new List<Android.Gms.Maps.Model.Marker>();
                    return markers.Count + " markers" + (markers.Count > 0 ? ": " + string.Join(" ", markers.Select(m => m.Title)) : "");
                case ListView list:
                    var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    return string.Join(" | ", items.Take(15).Select((item, i) => (i + 1) + ". " + (item.GetType().GetProperty("Text")?.GetValue(item) ?? item)))
                        + (items.Count > 15 ? " | ... " + items.Count + " rows" : "");
                case CarouselView carousel:   // each image as the item's ImageUrl and NewOrRemoved flag show it
                    var images = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    return images.Count + " images" + string.Concat(images.Select((item, i) => (i == 0 ? ": " : " | ") + (i == carousel.Position ? "*" : "")
                        + Path.GetFileName(item.GetType().GetProperty("ImageUrl")?.GetValue(item) as string) + " " + item.GetType().GetProperty("NewOrRemoved")?.GetValue(item)));
                case Entry entry: return string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.Text;
                default: return element.GetType().GetProperty("Text")?.GetValue(element) as string;
            }
        }

        /// <summary>The GoogleMap of the first visible map renderer in the element.</summary>
        private static GoogleMap NativeMap(Element element)
            => Descendants(element).Where(IsShown).OfType<VisualElement>().Select(Platform.GetRenderer)
                .OfType<Xamarin.Forms.Maps.Android.MapRenderer>().FirstOrDefault()?.NativeMap;

        private static bool IsShown(Element element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsVisible) return false;
            }
            return true;
        }

        /// <summary>
        /// The visible elements that have an x:Name (in the XAML of the page or of a control on it), a field of the page or a text, in
        /// tree order; what is inside an element with a text (a button's own label) is part of it.
        /// </summary>
        private static IEnumerable<(Element Element, string Name, string Text)> Shown(Element root)
        {
            var names = Names(root);
            var stack = new Stack<Element>();
            if (root != null) stack.Push(root);
            while (stack.Count > 0)
            {
                var element = stack.Pop();
                if (element is VisualElement visual && !visual.IsVisible) continue;
                var text = Text(element);
                names.TryGetValue(element, out var name);
                if (name != null || !string.IsNullOrEmpty(text)) yield return (element, name, text);
                if (!string.IsNullOrEmpty(text)) continue;
                foreach (var child in ((IElementController)element).LogicalChildren.Reverse()) stack.Push(child);
            }
        }

        private static Dictionary<Element, string> Names(Element root)
        {
            var names = new Dictionary<Element, string>();
            foreach (var owner in Descendants(root))
            {
                for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetCustomAttribute<GeneratedCodeAttribute>() != null && field.GetValue(owner) is Element named && !names.ContainsKey(named))
                        {
                            names[named] = field.Name;
                        }
                    }
                }
            }
            for (var type = root?.GetType(); root is Page && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(root) is Element named && !names.ContainsKey(named)) names[named] = field.Name;
                }
            }
            foreach (var element in Descendants(root).Where(e => !names.ContainsKey(e)))
            {
                if (element.GetType().GetField("Clicked", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(element) is Delegate clicked) names[element] = clicked.GetInvocationList()[0].Method.Name;
            }
            return names;
        }

        private static IEnumerable<Element> Descendants(Element element)
        {
            if (element == null) yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var descendant in Descendants(child)) yield return descendant;
            }
        }
    }
}

// Stand-in for FormsAppCompatActivity and the Android Platform of Xamarin.Forms
// (Xamarin.Forms.Platform.Android): the activity runs the Application's lifecycle and Back; the
// current page appears, and each of its elements (and each added later) gets its renderer, the one
// exported with [assembly: ExportRenderer] or a default one, set as its Renderer property before the
// renderer gets the element; alerts and action sheets become Dialogs that the host shows and answers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application _application;
        private bool _started;

        protected void LoadApplication(Application application)
        {
            _application = application;
            Application.SetCurrentApplication(application);
            Platform.Subscribe();
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    Platform.SetPage(application.MainPage, this);
                }
            };
            Platform.SetPage(application.MainPage, this);
        }

        protected override void OnStart()
        {
            if (!_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnStop() => _application.SendSleep();

        protected override void OnRestart() => _application.SendResume();

        public override void OnBackPressed()
        {
            if (_application.MainPage == null || !_application.MainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }

    /// <summary>An alert or action sheet on screen; Answer taps one of its buttons.</summary>
    public class Dialog
    {
        private readonly Action<string> _answer;

        public Dialog(string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        public void Answer(string button)
        {
            Platform.Dialogs.Remove(this);
            _answer(button);
        }
    }

    public static class Platform
    {
        /// <summary>Set on each element shown, just before its renderer gets the element.</summary>
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        private static readonly object s_subscriber = new object();
        private static Page s_page;
        private static Context s_context;

        /// <summary>Open dialogs, oldest first; changed on the main thread only.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        public static IVisualElementRenderer GetRenderer(VisualElement element)
            => (IVisualElementRenderer)element.GetValue(RendererProperty);

        internal static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, args) =>
                Show(new Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }, button => args.SetResult(button == args.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(s_subscriber, Page.ActionSheetSignalName, (page, args) =>
                Show(new Dialog(args.Title, null, new[] { args.Destruction }.Concat(args.Buttons).Concat(new[] { args.Cancel }), args.SetResult)));
        }

        private static void Show(Dialog dialog) => Looper.MainLooper.Post(() => Dialogs.Add(dialog));

        internal static void SetPage(Page page, Context context)
        {
            if (s_page != null)
            {
                s_page.DescendantAdded -= OnDescendantAdded;
                s_page.SendDisappearing();
            }
            s_page = page;
            s_context = context;
            if (page != null)
            {
                page.DescendantAdded += OnDescendantAdded;
                AttachTree(page);
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
                page.SendAppearing();
            }
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            var page = s_page;
            Looper.MainLooper.Post(() =>
            {
                if (page == s_page) Attach(e.Element);
            });
        }

        private static void AttachTree(Element element)
        {
            Attach(element);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                AttachTree(child);
            }
        }

        private static void Attach(Element element)
        {
            if (!(element is VisualElement visual) || GetRenderer(visual) != null)
            {
                return;
            }
            if (visual is Page)
            {
                visual.IsPlatformEnabled = true;
            }
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, s_context) ?? new DefaultRenderer();
            visual.SetValue(RendererProperty, renderer);
            renderer.SetElement(visual);
        }
    }

    /// <summary>The renderer of an element that no renderer is exported for.</summary>
    public class DefaultRenderer : IVisualElementRenderer
    {
        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element) => Element = element;
    }
}

// Stand-in for the renderer bases of Xamarin.Forms.Platform.Android and Xamarin.Forms.Maps.Android:
// a renderer gets its element through SetElement, runs OnElementChanged and then
// OnElementPropertyChanged for each property change of the element. The map renderer's GoogleMap
// (NativeMap) exists from the first element on.
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ScrollView), typeof(Xamarin.Forms.Platform.Android.ScrollViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : System.EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
            }
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // This stub only creates the EditText. Xamarin.Forms' EntryRenderer also copies the
            // entry's text, placeholder and other properties to the control and sends typed text
            // back, which nothing here does.
            if (Control == null)
            {
                SetNativeControl(new EditText(Context));
            }
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, EditText>
    {
        public EditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            if (Control == null)
            {
                SetNativeControl(new EditText(Context));
            }
        }
    }

    /// <summary>Scrolls where the element asks (ScrollToAsync) and reports the scroll finished, which the awaiting code waits for.</summary>
    public class ScrollViewRenderer : ViewRenderer<ScrollView, AView>
    {
        public ScrollViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ScrollView> e)
        {
            if (e.OldElement != null) e.OldElement.ScrollToRequested -= OnScrollToRequested;
            if (e.NewElement != null) e.NewElement.ScrollToRequested += OnScrollToRequested;
        }

        private void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var controller = (IScrollViewController)Element;
            // This stub jumps straight to the position and ignores e.ShouldAnimate. The
            // Xamarin.Forms renderer scrolls its native view, animated when asked, before it
            // reports the scroll finished.
            var position = e.Mode == ScrollToMode.Element ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
            controller.SetScrolledPosition(position.X, position.Y);
            controller.SendScrollFinished();
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
            => new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
    }

    public static class ContextExtensions
    {
        /// <summary>
        /// This stub only casts, so any ContextWrapper gives null. Xamarin.Forms instead unwraps
        /// each ContextWrapper's BaseContext until it reaches an Activity.
        /// </summary>
        public static Activity GetActivity(this Context self) => self as Activity;
    }
}

namespace Xamarin.Forms.Maps.Android
{
    public class MapRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<Map, AView>
    {
        public MapRenderer(Context context) : base(context) { }

        /// <summary>Protected in Xamarin.Forms.Maps; public here so the host can touch its markers.</summary>
        public GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            if (e.NewElement != null && NativeMap == null)
            {
                NativeMap = new GoogleMap();
            }
        }
    }
}

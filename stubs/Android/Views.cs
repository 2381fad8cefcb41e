// Stand-in for Android.Views (Mono.Android): View, ViewGroup, touch events and the activity's
// Window (soft-input mode and flags are kept, there is no screen to apply them to).
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Content.Res.Resources Resources => Context.Resources;
        public Drawable Background { get; set; } = new Drawable();

        /// <summary>
        /// Always true here, and no listener is called, unlike Android, which returns whether the
        /// view handled the event.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => true;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public class MotionEvent
    {
        private readonly float _x;
        private readonly float _y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }
        public int ActionIndex => 0;

        /// <summary>
        /// The pointerIndex is ignored here, whereas Android gives the coordinates of that pointer.
        /// </summary>
        public void GetPointerCoords(int pointerIndex, PointerCoords outPointerCoords)
        {
            outPointerCoords.X = _x;
            outPointerCoords.Y = _y;
        }

        public class PointerCoords
        {
            public float X { get; set; }
            public float Y { get; set; }
        }
    }

    public enum SoftInput
    {
        AdjustResize = 0x10,
        AdjustPan = 0x20,
        AdjustNothing = 0x30
    }

    [System.Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    public class Window
    {
        public SoftInput SoftInputMode { get; private set; }
        public WindowManagerFlags Flags { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}

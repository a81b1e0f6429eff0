// Stand-in for Mono.Android (Android.Views, Android.Views.InputMethods): views, the window, hardware keys, gravity, the soft keyboard.
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool ScrollbarFadingEnabled { get; set; } = true;
        public int ScrollBarFadeDuration { get; set; }

        /// <summary>
        /// Always true here; Android's RequestFocus returns whether the view actually took focus.
        /// </summary>
        public bool RequestFocus() => true;

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        /// <summary>
        /// An index outside the children throws here, while Android's GetChildAt returns null.
        /// </summary>
        public View GetChildAt(int index) => children[index];

        public void AddView(View child) => children.Add(child);
    }

    public class Window
    {
        internal Window(Context context)
        {
            DecorView = new View(context);
        }

        public View DecorView { get; }
    }

    public enum Keycode
    {
        Back = 4,
        DpadUp = 19,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
        VolumeUp = 24,
        VolumeDown = 25,
        Enter = 66
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public interface IMenuItem
    {
    }

    [System.Flags]
    public enum GravityFlags
    {
        Center = 17,
        Bottom = 80
    }

    public static class Gravity
    {
        /// <summary>
        /// ORs the direction into the flags, unlike Android, which resolves start and end gravity
        /// against it.
        /// </summary>
        public static GravityFlags GetAbsoluteGravity(GravityFlags gravity, GravityFlags layoutDirection) => gravity | layoutDirection;
    }

    [System.Flags]
    public enum SoftInput
    {
        AdjustPan = 32
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6
    }

    [System.Flags]
    public enum ShowFlags
    {
        Forced = 2
    }

    [System.Flags]
    public enum HideSoftInputFlags
    {
        ImplicitOnly = 1
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags) => true;

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
        }
    }
}

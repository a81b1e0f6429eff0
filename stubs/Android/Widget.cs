// Stand-in for Mono.Android (Android.Widget): native text boxes, switch, spinner and toasts on the console.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public InputTypes InputType { get; set; }
        public ImeAction ImeOptions { get; set; }

        /// <summary>
        /// Never raised in this stub, unlike Android, which fires it on an editor action.
        /// </summary>
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }

        public void SetImeActionLabel(string label, ImeAction actionId)
        {
        }

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
        }

        public class EditorActionEventArgs : EventArgs
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Switch : View
    {
        bool isChecked;

        public Switch(Context context) : base(context)
        {
        }

        public string TextOn { get; set; }
        public string TextOff { get; set; }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CheckedChange;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// Has no setter, so it is always 0 here; Android gives the selected item's position.
            /// </summary>
            public int Position { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public ArrayAdapter Adapter { get; set; }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
    }

    public class ArrayAdapter
    {
        public void SetDropDownViewResource(int resource)
        {
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        /// <summary>
        /// Prints the text to the console; the gravity and length are ignored.
        /// </summary>
        public void Show() => Console.WriteLine("Toast: " + text);
    }
}

/*
 * Sets up DratevikEntry text fields on Android with a sans-serif typeface, select-all on focus,
 * and an IME action key chosen from the entry's ReturnType. When that key is pressed,
 * Control_EditorAction decides whether to drop focus and then raises the entry's Completed event.
 * ShowKeyboard lets callers focus the field and force the soft keyboard open.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZalnoTec.Class;
using ZalnoTec.Droid;
using Android.Views.InputMethods;

[assembly: ExportRenderer(typeof(DratevikEntry), typeof(DratevikEntryRenderer))]

namespace ZalnoTec.Droid
{
    public class DratevikEntryRenderer : EntryRenderer
    {
        private DratevikEntry base_entry;

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // base_entry is null when the element is not a DratevikEntry, and the editor-action
            // handler checks for that before using it.
            base_entry = Element as DratevikEntry as DratevikEntry;

            if (Control != null)
            {
                var control = this.Control;

                // SetReturnType below assigns ImeOptions in each of its cases, so the value that
                // remains comes from ReturnType.
                if ((Element as DratevikEntry).SetImeToNext)
                {
                    control.ImeOptions = ImeAction.Next;
                }
                control.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);

                SetReturnType(base_entry);

                // Removing the handler before adding it keeps a single subscription if
                // OnElementChanged runs more than once for the same native control.
                control.EditorAction -= Control_EditorAction;
                control.EditorAction += Control_EditorAction;
                control.SetSelectAllOnFocus(true);
            }
        }

        void Control_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Focus is kept only when the return type is Next and App.Respondendo does not report
            // disabled buttons. For example, ReturnType Next with App.Respondendo null keeps
            // focus, while Done drops it.
            if(base_entry== null || base_entry.ReturnType != ReturnType.Next || (App.Respondendo!= null && App.Respondendo.botoesDesabilitados))
                Element?.Unfocus();
            // Completed is raised whether or not focus was dropped.
            base_entry?.InvokeCompleted();
        }

        private void SetReturnType(DratevikEntry entry)
        {
            switch (entry.ReturnType)
            {
                case ReturnType.Go:
                    Control.ImeOptions = ImeAction.Go;
                    // The label is the text shown on the keyboard's action key, paired with the
                    // same action id.
                    Control.SetImeActionLabel("Go", ImeAction.Go);
                    break;
                case ReturnType.Next:
                    Control.ImeOptions = ImeAction.Next;
                    Control.SetImeActionLabel("Next", ImeAction.Next);
                    break;
                case ReturnType.Send:
                    Control.ImeOptions = ImeAction.Send;
                    Control.SetImeActionLabel("Send", ImeAction.Send);
                    break;
                case ReturnType.Search:
                    Control.ImeOptions = ImeAction.Search;
                    Control.SetImeActionLabel("Search", ImeAction.Search);
                    break;
                // Any other ReturnType, including Default, falls back to Done.
                default:
                    Control.ImeOptions = ImeAction.Done;
                    Control.SetImeActionLabel("Done", ImeAction.Done);
                    break;
            }
        }

        private void Handle_OnShowKeyboard()
        {
            ShowKeyboard();
        }

        public void ShowKeyboard()
        {
            // Focus is requested first so the input method attaches to this field before it is
            // forced to show.
            Control.RequestFocus();
            InputMethodManager imm = Control.Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            imm.ShowSoftInput(Control, ShowFlags.Forced);
            imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
        }


    }
}

// Stand-in for Xamarin.Android's Android.Widget: the EditText of a dialog (the console answers
// it, see AlertDialog) and Toast, which writes its text to the console.
using System;
using Android.Content;
using Android.Text;

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        IInputFilter[] filters = new IInputFilter[0];
        string text = "";

        public EditText(Context context)
        {
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; }
        }

        public InputTypes InputType { get; set; }

        // The console has no cursor; the selection only matters to an on-screen field.
        public void SetSelection(int index)
        {
        }

        public void SetFilters(IInputFilter[] filters)
        {
            this.filters = filters;
        }

        // Typed text passes the filters, as keyboard input does on Android.
        internal void Type(string typed)
        {
            foreach (IInputFilter filter in filters)
            {
                InputFilterLengthFilter length = filter as InputFilterLengthFilter;
                if (length != null && typed.Length > length.Max)
                {
                    typed = typed.Substring(0, length.Max);
                }
            }
            Text = typed;
        }

        // A password field shows dots, not the text.
        internal string Shown
        {
            get
            {
                bool hidden = (InputType & InputTypes.TextVariationVisiblePassword) == InputTypes.TextVariationPassword;
                return hidden ? new string('*', text.Length) : text;
            }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Console.WriteLine("[Android] Toast: " + text);
        }
    }
}

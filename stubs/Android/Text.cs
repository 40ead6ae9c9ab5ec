// Stand-in for Xamarin.Android's Android.Text: the input types and the length filter of an
// EditText.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassPhone = 0x3,
        TextVariationEmailAddress = 0x20,
        TextVariationPassword = 0x80,
        TextVariationVisiblePassword = 0x90
    }

    public interface IInputFilter
    {
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        internal readonly int Max;

        public InputFilterLengthFilter(int max)
        {
            Max = max;
        }
    }
}

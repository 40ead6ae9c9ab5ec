// Stand-in for Xamarin.Android's Android.Runtime.PreserveAttribute, a hint to the Android linker.
// Nothing is linked away here, so it is inert.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}

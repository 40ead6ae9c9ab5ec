// Stand-in for Xamarin.Android's Android.Content: Context, Intent, the shared-preferences
// interfaces and the dialog click arguments. There is no other app on this device, so
// StartActivity writes the intent to the console.
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual string PackageName
        {
            get { return ApplicationContext.PackageName; }
        }

        public virtual Context ApplicationContext
        {
            get { return Application.Current; }
        }

        public Resources Resources
        {
            get { return Resources.Device; }
        }

        public AssetManager Assets
        {
            get { return AssetManager.Device; }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            if (name == "activity")
            {
                return new ActivityManager();
            }
            return null;
        }

        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("[Android] StartActivity: " + intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly string action;
        readonly Android.Net.Uri uri;
        string type;
        readonly List<KeyValuePair<string, string>> extras = new List<KeyValuePair<string, string>>();

        public Intent(string action)
        {
            this.action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            this.action = action;
            this.uri = uri;
        }

        public Intent PutExtra(string name, string value)
        {
            extras.Add(new KeyValuePair<string, string>(name, value));
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            extras.Add(new KeyValuePair<string, string>(name, value == null ? null : "[" + string.Join(", ", value) + "]"));
            return this;
        }

        public Intent SetType(string type)
        {
            this.type = type;
            return this;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder("action=" + action);
            if (uri != null)
            {
                text.Append(" uri=" + uri);
            }
            if (type != null)
            {
                text.Append(" type=" + type);
            }
            foreach (KeyValuePair<string, string> extra in extras)
            {
                text.Append(Environment.NewLine + "    " + extra.Key + "=" + extra.Value);
            }
            return text.ToString();
        }
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

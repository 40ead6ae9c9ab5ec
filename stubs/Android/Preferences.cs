// Stand-in for Xamarin.Android's Android.Preferences.PreferenceManager: the app's default
// shared preferences, held in memory for the life of the process.
using System.Collections.Generic;
using Android.Content;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        static readonly Dictionary<string, MemorySharedPreferences> preferences = new Dictionary<string, MemorySharedPreferences>();

        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            string name = context.PackageName + "_preferences";
            lock (preferences)
            {
                MemorySharedPreferences prefs;
                if (!preferences.TryGetValue(name, out prefs))
                {
                    prefs = new MemorySharedPreferences();
                    preferences.Add(name, prefs);
                }
                return prefs;
            }
        }

        class MemorySharedPreferences : ISharedPreferences
        {
            readonly Dictionary<string, bool> booleans = new Dictionary<string, bool>();

            public bool GetBoolean(string key, bool defValue)
            {
                lock (booleans)
                {
                    bool value;
                    return booleans.TryGetValue(key, out value) ? value : defValue;
                }
            }

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(this);
            }

            class Editor : ISharedPreferencesEditor
            {
                readonly MemorySharedPreferences prefs;
                readonly Dictionary<string, bool> pending = new Dictionary<string, bool>();

                public Editor(MemorySharedPreferences prefs)
                {
                    this.prefs = prefs;
                }

                public ISharedPreferencesEditor PutBoolean(string key, bool value)
                {
                    pending[key] = value;
                    return this;
                }

                public bool Commit()
                {
                    lock (prefs.booleans)
                    {
                        foreach (KeyValuePair<string, bool> entry in pending)
                        {
                            prefs.booleans[entry.Key] = entry.Value;
                        }
                    }
                    pending.Clear();
                    return true;
                }
            }
        }
    }
}

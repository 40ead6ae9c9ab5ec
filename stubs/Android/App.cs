// Stand-in for Xamarin.Android's Android.App: the activity, its manifest attribute, the
// application context and the ActivityManager's memory report (read from this machine).
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label;
        public bool MainLauncher;
        public ConfigChanges ConfigurationChanges;
        public ScreenOrientation ScreenOrientation;
    }

    public class Activity : Context
    {
        readonly IWindowManager windowManager = new DeviceWindowManager();

        public Activity()
        {
            if (Application.Current == null)
            {
                // The app's package is named after the assembly that holds its activity.
                Application.Current = new Application(GetType().Assembly.GetName().Name.ToLowerInvariant());
            }
        }

        public IWindowManager WindowManager
        {
            get { return windowManager; }
        }

        /// <summary>
        /// What Android calls when it creates the activity: the Host calls it to start the app.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// Raised when the app sets its content view, i.e. once its game window exists: from then
        /// on the device's input reaches the app. The Host hooks the touch screen on here.
        /// </summary>
        public event EventHandler ContentViewSet;

        // The game draws into its own SDL window, so there is no view tree to attach a view to.
        public void SetContentView(View view)
        {
            if (ContentViewSet != null)
            {
                ContentViewSet(this, EventArgs.Empty);
            }
        }

        bool paused;

        // The app keeps running behind the launcher, which this device has none of to show: as on
        // a device, the activity is paused until the user comes back to it (PerformResume).
        public bool MoveTaskToBack(bool nonRoot)
        {
            Console.WriteLine("[Android] MoveTaskToBack: the app goes to the background.");
            if (!paused)
            {
                paused = true;
                OnPause();
            }
            return true;
        }

        /// <summary>
        /// What Android calls when the user comes back to a paused app: the Host calls it when the
        /// user touches the app's window. Returns whether the app was paused.
        /// </summary>
        public bool PerformResume()
        {
            if (!paused)
            {
                return false;
            }
            paused = false;
            OnResume();
            return true;
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnResume()
        {
        }

        class DeviceWindowManager : IWindowManager
        {
            public Display DefaultDisplay
            {
                get { return Display.Device; }
            }
        }
    }

    internal sealed class Application : Context
    {
        internal static Application Current;

        readonly string packageName;

        internal Application(string packageName)
        {
            this.packageName = packageName;
        }

        public override string PackageName
        {
            get { return packageName; }
        }

        public override Context ApplicationContext
        {
            get { return this; }
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            outInfo.AvailMem = ReadAvailableMemory();
        }

        static long ReadAvailableMemory()
        {
            try
            {
                foreach (string line in File.ReadLines("/proc/meminfo"))
                {
                    if (line.StartsWith("MemAvailable:", StringComparison.Ordinal))
                    {
                        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        return long.Parse(parts[1]) * 1024;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            GCMemoryInfo gc = GC.GetGCMemoryInfo();
            return gc.TotalAvailableMemoryBytes - gc.MemoryLoadBytes;
        }

        public class MemoryInfo : Java.Lang.Object
        {
            public long AvailMem { get; set; }
        }
    }
}

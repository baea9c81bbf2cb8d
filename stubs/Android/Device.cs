// Stand-in for an Android device: one UI thread, the activity back stack, the app's resource files
// and a console that takes the commands screen, tap, type, back, wait and quit. No real Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Preferences;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class Device
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly List<Activity> stack = new List<Activity>();
        static Thread uiThread;
        static Type resourceClass;

        public static TextWriter Out { get; set; } = Console.Out;
        internal static AlertDialog Dialog { get; set; }
        static Activity Top => stack.LastOrDefault();

        /// <summary>Clears the device, loads the shared preferences of dataDir and starts the
        /// app's MainLauncher activity.</summary>
        public static void Start(Assembly app, string dataDir)
        {
            resourceClass = app.GetTypes().First(t => t.Name == "Resource");
            Directory.CreateDirectory(dataDir);
            SharedPreferences.Default.Load(Path.Combine(dataDir, "shared_prefs.json"));
            if (uiThread == null)
            {
                uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                uiThread.Start();
            }
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Send(() =>
            {
                stack.Clear();
                Switch(new Intent(Application.Context, launcher));
            });
        }

        /// <summary>Reads one command a line until the input ends or says quit.</summary>
        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null && Execute(line)) { }
        }

        public static bool Execute(string line)
        {
            var words = line.Trim().Split(' ', 3);
            switch (words[0])
            {
                case "screen": Send(() => Out.Write(Screen())); break;
                case "tap" when words.Length > 1: Send(() => Tap(words[1])); break;
                case "type" when words.Length > 1: Send(() => Type(words[1], words.Length > 2 ? words[2] : "")); break;
                case "back": Send(Back); break;
                case "wait" when words.Length > 1: Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1]))); break;
                case "quit": return false;
                case "": break;
                default: Out.WriteLine("commands: screen, tap ID, type ID TEXT, back, wait SECONDS, quit"); break;
            }
            return true;
        }

        internal static void Post(Action action) => queue.Add(action);

        internal static void Send(Action action)
        {
            if (Thread.CurrentThread == uiThread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // An exception is printed and the loop goes on; on Android an uncaught exception
                // on the UI thread ends the app.
                try { action(); }
                catch (Exception e) { Out.WriteLine("crash: " + e); }
            }
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Device.Send(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Switches activities as Android does for the flags and the [Activity] launch
        /// mode: NoHistory, SingleTask, SingleTop, NewTask|ClearTask.</summary>
        internal static void Launch(Intent intent) => Post(() => Switch(intent));

        static void Switch(Intent intent)
        {
            Dialog = null;
            var mode = intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
            if (Top != null && Top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                stack.Remove(Top);
            if (intent.Flags.HasFlag(ActivityFlags.NewTask | ActivityFlags.ClearTask))
                stack.Clear();
            var existing = mode == Content.PM.LaunchMode.SingleTask ? stack.FindLastIndex(a => a.GetType() == intent.Component)
                : mode == Content.PM.LaunchMode.SingleTop && Top?.GetType() == intent.Component ? stack.Count - 1 : -1;
            // A reused activity only gets OnResume here, while Android first pauses it and
            // delivers the new intent through OnNewIntent; the activities removed above it are
            // never paused or destroyed.
            if (existing >= 0)
            {
                stack.RemoveRange(existing + 1, stack.Count - existing - 1);
                Out.WriteLine("activity: " + Top.GetType().Name);
                Top.OnResume();
                return;
            }
            // The activity being covered gets no OnPause or OnStop, unlike Android.
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            stack.Add(activity);
            Out.WriteLine("activity: " + activity.GetType().Name);
            activity.OnCreate(null);
            activity.OnResume();
        }

        static void Back()
        {
            if (Dialog != null)
            {
                Dialog = null;
                return;
            }
            // The finished activity gets no OnPause or OnDestroy here, unlike Android.
            if (Top != null) stack.Remove(Top);
            Out.WriteLine("activity: " + (Top == null ? "(closed)" : Top.GetType().Name));
            Top?.OnResume();
        }

        static IEnumerable<View> Views() =>
            (Dialog?.View.Tree() ?? Enumerable.Empty<View>()).Concat(Top?.ContentView?.Tree() ?? Enumerable.Empty<View>());

        static View ViewNamed(string id) => Views().FirstOrDefault(v => Name("Id", v.Id) == id);

        static string Screen()
        {
            var text = new StringWriter();
            text.WriteLine(Top == null ? "(closed)" : Top.GetType().Name);
            void Print(View view)
            {
                var name = Name("Id", view.Id);
                if (name == null) return;
                var label = (view as TextView)?.Text;
                if (string.IsNullOrEmpty(label)) label = (view as TextView)?.Hint == null ? "" : "(" + ((TextView)view).Hint + ")";
                text.WriteLine("  " + name + ":" + (label == "" ? "" : " " + label) + (view.Enabled ? "" : " [disabled]")
                    + (view.Visibility == ViewStates.Visible ? "" : " [hidden]"));
            }
            foreach (var view in Top?.ContentView?.Tree() ?? Enumerable.Empty<View>()) Print(view);
            if (Dialog != null)
            {
                text.WriteLine("dialog:");
                foreach (var view in Dialog.View.Tree()) Print(view);
            }
            foreach (var preference in Preferences())
                text.WriteLine("  " + preference.Key + ": " + preference.Title + (preference.Summary == null ? "" : " - " + preference.Summary));
            return text.ToString();
        }

        static IEnumerable<Android.Support.V7.Preferences.Preference> Preferences() =>
            (Top as Android.Support.V7.App.AppCompatActivity)?.SupportFragmentManager.Fragment?.Preferences
            ?? Enumerable.Empty<Android.Support.V7.Preferences.Preference>();

        static void Tap(string id)
        {
            var view = ViewNamed(id);
            if (view != null)
            {
                if (view.Enabled && view.Visibility == ViewStates.Visible) view.PerformClick();
                else Out.WriteLine(id + " cannot be tapped");
                return;
            }
            var preference = Preferences().FirstOrDefault(p => p.Key == id);
            if (preference != null) preference.PerformClick();
            else Out.WriteLine("no " + id + " on screen");
        }

        static void Type(string id, string text)
        {
            if (ViewNamed(id) is EditText input) input.Text = text;
            else if (Preferences().FirstOrDefault(p => p.Key == id) is Android.Support.V7.Preferences.EditTextPreference preference)
                preference.Enter(text);
            else Out.WriteLine("no text field " + id + " on screen");
        }

        /// <summary>The name that the app's Resource class gives to an id of a kind (Id, Layout,
        /// String, Xml).</summary>
        internal static string Name(string kind, int id) =>
            resourceClass.GetNestedType(kind)?.GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;

        internal static int Id(string kind, string name) => (int)resourceClass.GetNestedType(kind).GetField(name).GetValue(null);

        /// <summary>The class that a resource file's element names, by its name or its full name in
        /// any case, among the subclasses of baseType here or in the app.</summary>
        internal static Type ClassOf(XElement element, Type baseType, Assembly app = null)
        {
            var name = element.Name.LocalName;
            return new[] { baseType.Assembly, app ?? baseType.Assembly }.SelectMany(a => a.GetTypes()).First(t => baseType.IsAssignableFrom(t)
                && (t.Name == name || string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)));
        }

        internal static XElement ResourceFile(string folder, string name) =>
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml"));
    }
}

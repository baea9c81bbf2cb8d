// Stand-in for Android's application classes (Mono.Android and the support library's app classes):
// contexts, resources, intents, activities and dialogs, run by the Device on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }
}

namespace Android.Content.Res
{
    public class Resources
    {
        Dictionary<string, string> strings;

        /// <summary>Reads Resources/values/strings.xml through the app's Resource class.</summary>
        public string GetString(int id)
        {
            // Only the \' escape is undone; Android also resolves escapes such as \n and \" and
            // strips enclosing quotes, which these strings keep as written.
            strings ??= App.Device.ResourceFile("values", "strings").Elements("string")
                .ToDictionary(e => (string)e.Attribute("name"), e => e.Value.Replace("\\'", "'"));
            return strings[App.Device.Name("String", id)];
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        static readonly Res.Resources resources = new Res.Resources();
        public Res.Resources Resources => resources;
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTask = 0x8000 }

    public class Intent
    {
        public Intent(Context context, Type type) => Component = type;
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }
}

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public Type ParentActivity { get; set; }
    }

    public class Activity : Context
    {
        internal View ContentView { get; private set; }
        public LayoutInflater LayoutInflater { get; } = new LayoutInflater();

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }

        public void SetContentView(int layoutResId) => ContentView = LayoutInflater.Inflate(layoutResId, null);
        public T FindViewById<T>(int id) where T : View => ContentView?.Find<T>(id);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void StartActivity(Intent intent) => Device.Launch(intent);
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        /// <summary>
        /// Always queued, even when called on the UI thread, where Android runs the action at once.
        /// </summary>
        public void RunOnUiThread(Action action) => Device.Post(action);
    }

    public class AlertDialog
    {
        internal View View { get; private set; }
        /// <summary>
        /// Only one dialog is kept: showing another replaces it, where Android can show several at
        /// once.
        /// </summary>
        public void Show() => Device.Dialog = this;
        public T FindViewById<T>(int id) where T : View => View?.Find<T>(id);

        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }

            public Builder SetView(View view)
            {
                dialog.View = view;
                return this;
            }

            public AlertDialog Create() => dialog;
        }
    }
}

namespace Android.Support.V4.App
{
    public class Fragment
    {
        public void StartActivity(Intent intent) => Android.App.Device.Launch(intent);
    }

    public class FragmentManager
    {
        internal Android.Support.V7.Preferences.PreferenceFragmentCompat Fragment { get; set; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    }

    public class FragmentTransaction
    {
        readonly FragmentManager manager;
        Fragment fragment;
        internal FragmentTransaction(FragmentManager manager) => this.manager = manager;

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            this.fragment = fragment;
            return this;
        }

        /// <summary>Shows the fragment at once; a preference fragment builds its preferences.</summary>
        public int Commit()
        {
            // Runs at once and ignores the container id, whereas Android commits asynchronously
            // and returns a negative number when nothing was added to the back stack.
            manager.Fragment = fragment as Android.Support.V7.Preferences.PreferenceFragmentCompat;
            manager.Fragment?.OnCreatePreferences(null, null);
            return 0;
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public Android.Support.V4.App.FragmentManager SupportFragmentManager { get; } = new Android.Support.V4.App.FragmentManager();
        public ActionBar SupportActionBar { get; } = new ActionBar();
    }

    public class ActionBar
    {
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
    }
}

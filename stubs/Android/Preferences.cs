// Stand-in for Android's shared preferences and the support library's preference screens: values
// kept in a JSON file in the device's data folder, preferences built from the app's xml files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Default;
    }

    /// <summary>The device's one preference store, saved to its file at each commit.</summary>
    internal class SharedPreferences : ISharedPreferences
    {
        internal static readonly SharedPreferences Default = new SharedPreferences();
        Dictionary<string, string> values = new Dictionary<string, string>();
        string file;

        internal void Load(string path)
        {
            lock (this)
            {
                file = path;
                values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (this) return values.TryGetValue(key, out var value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();
            internal Editor(SharedPreferences owner) => this.owner = owner;

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                lock (owner)
                {
                    foreach (var change in changes) owner.values[change.Key] = change.Value;
                    File.WriteAllText(owner.file, JsonSerializer.Serialize(owner.values));
                }
                // Always true; Android returns false when the write fails, whereas here a failed
                // write throws.
                return true;
            }
        }
    }
}

namespace Android.Support.V7.Preferences
{
    public class Preference : Java.Lang.Object
    {
        public Preference(Context context, IAttributeSet attrs)
        {
            Key = attrs?.GetAttributeValue(Device.AndroidNs.NamespaceName, "key");
            // Key and title are read as written, so a reference such as @string/name stays
            // unresolved, unlike Android, and the summary attribute is not read.
            Title = attrs?.GetAttributeValue(Device.AndroidNs.NamespaceName, "title");
        }

        internal string Key { get; }
        internal string Title { get; }
        public string Summary { get; set; }
        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        internal void PerformClick() => PreferenceClick?.Invoke(this, new PreferenceClickEventArgs());

        /// <summary>A value entered by the user: the change is raised, then the value stored.</summary>
        internal void Enter(string value)
        {
            // The value is stored whatever the handlers do; on Android a change listener can
            // reject it, and then it is not saved.
            PreferenceChange?.Invoke(this, new PreferenceChangeEventArgs(value));
            ((EditTextPreference)this).Text = value;
        }

        public class PreferenceClickEventArgs : EventArgs { }

        public class PreferenceChangeEventArgs : EventArgs
        {
            internal PreferenceChangeEventArgs(object newValue) => NewValue = newValue;
            public object NewValue { get; }
        }
    }

    /// <summary>Keeps its text in the shared preferences under its key.</summary>
    public class EditTextPreference : Preference
    {
        string text;

        public EditTextPreference(Context context) : this(context, null) { }
        public EditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs) { }
        public EditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }
        protected EditTextPreference(IntPtr javaReference, Runtime.JniHandleOwnership transfer) : this(null, null) { }

        public virtual string Text
        {
            get => text;
            set
            {
                text = value;
                // A null value is saved as null; Android's PutString with null removes the key
                // instead.
                if (Key != null) Android.Preferences.SharedPreferences.Default.Edit().PutString(Key, value).Commit();
            }
        }
    }

    public abstract class PreferenceFragmentCompat : Android.Support.V4.App.Fragment
    {
        internal List<Preference> Preferences { get; } = new List<Preference>();

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public Preference FindPreference(string key) => Preferences.FirstOrDefault(p => p.Key == key);

        /// <summary>Builds the preferences of Resources/xml/NAME.xml; element names are preference
        /// classes, an edit text takes its stored value.</summary>
        public void SetPreferencesFromResource(int preferencesResId, string key)
        {
            // Only the root's direct children are built and the key argument is ignored; Android
            // inflates nested groups too and can start at the screen named by the key.
            foreach (var element in Device.ResourceFile("xml", Device.Name("Xml", preferencesResId)).Elements())
            {
                var type = Device.ClassOf(element, typeof(Preference), GetType().Assembly);
                var preference = (Preference)Activator.CreateInstance(type, Application.Context, new Attributes(element));
                if (preference is EditTextPreference edit)
                    edit.Text = Android.Preferences.SharedPreferences.Default.GetString(edit.Key, null);
                Preferences.Add(preference);
            }
        }

        class Attributes : IAttributeSet
        {
            readonly System.Xml.Linq.XElement element;
            internal Attributes(System.Xml.Linq.XElement element) => this.element = element;
            public string GetAttributeValue(string namespaceUri, string name) => (string)element.Attribute(System.Xml.Linq.XName.Get(name, namespaceUri));
        }
    }
}

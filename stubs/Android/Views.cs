// Stand-in for Android's views and widgets (Mono.Android and the design library): views built from
// the app's layout files, clicks, texts, visibility, animations ended at once, and toasts printed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Java.Lang
{
    public class Object { }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager { }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public bool Enabled { get; set; } = true;
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1f;
        public event EventHandler Click;

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
        internal virtual IEnumerable<View> Tree() => new[] { this };
        internal T Find<T>(int id) where T : View => Tree().FirstOrDefault(v => v.Id == id) as T;
    }

    public class ViewGroup : View
    {
        internal List<View> Children { get; } = new List<View>();
        internal override IEnumerable<View> Tree() => base.Tree().Concat(Children.SelectMany(c => c.Tree()));
    }

    /// <summary>Ends each animation at once: the view takes its final alpha.</summary>
    public class ViewPropertyAnimator
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) => this.view = view;

        public ViewPropertyAnimator Alpha(float value)
        {
            view.Alpha = value;
            return this;
        }

        /// <summary>
        /// The duration and the listener are ignored, so animation end callbacks never run, unlike
        /// Android.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetListener(object listener) => this;
    }

    public class LayoutInflater
    {
        /// <summary>Builds the views of Resources/layout/NAME.xml; element names are view classes.</summary>
        public View Inflate(int resource, ViewGroup root) => Build(Device.ResourceFile("layout", Device.Name("Layout", resource)));

        static View Build(XElement element)
        {
            var view = (View)Activator.CreateInstance(Device.ClassOf(element, typeof(View)));
            string Attribute(string attribute) => (string)element.Attribute(Device.AndroidNs + attribute);
            var id = Attribute("id");
            if (id != null) view.Id = Device.Id("Id", id.Substring(id.IndexOf('/') + 1));
            view.Enabled = Attribute("enabled") != "false";
            view.Visibility = Enum.Parse<ViewStates>(Attribute("visibility") ?? "visible", true);
            if (view is Widget.TextView text)
            {
                // Text and hint are taken as written; a reference such as @string/name is not
                // resolved as Android would.
                text.Text = Attribute("text");
                text.Hint = Attribute("hint");
            }
            if (view is ViewGroup group) group.Children.AddRange(element.Elements().Select(Build));
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public virtual string Text { get; set; }
        internal string Hint { get; set; }
    }

    public class Button : TextView { }
    public class EditText : TextView { }
    public class ProgressBar : View { }
    public class FrameLayout : ViewGroup { }
    public class LinearLayout : ViewGroup { }
    public class RelativeLayout : ViewGroup { }

    public enum ToastLength { Short, Long }

    /// <summary>Prints its text on the device's output when shown.</summary>
    public class Toast
    {
        readonly string text;
        Toast(string text) => this.text = text;
        public static Toast MakeText(Content.Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Out.WriteLine("toast: " + text);
    }
}

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : Android.Views.View { }
}

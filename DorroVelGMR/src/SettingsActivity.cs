/*
 * Hosts the settings screen. SettingsActivity places a SettingsFragment in its content frame, and
 * the fragment inflates the preference XML and wires three preferences by key. Changing the PayPal
 * or referral value sends it to the server through ApiManager. If the server reports failure, the
 * stored setting with the same key is emptied, and coded errors are shown as toasts. Logout
 * empties the saved credentials and restarts at registration. ExtendedEditTextPreference mirrors
 * its text into its summary.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Preferences;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using DorroVel.GMR.Api;
using DorroVel.GMR.Helpers;
using DorroVel.GMR.Shared;

namespace DorroVel.GMR
{
    [Activity(Label = "Paramètres",
              ScreenOrientation = ScreenOrientation.Portrait,
              LaunchMode = Android.Content.PM.LaunchMode.SingleTop,
              ParentActivity = typeof(MainActivity))]
    public class SettingsActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_settings);

            // Replace puts exactly one SettingsFragment into ContentFrame, dropping any fragment
            // already there.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.ContentFrame, new SettingsFragment()).Commit();
            // Up navigation returns to MainActivity, which the Activity attribute declares as
            // ParentActivity.
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }
    }

    public class SettingsFragment : PreferenceFragmentCompat
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            SetPreferencesFromResource(Resource.Xml.settings, rootKey);

            // FindPreference returns null for a key missing from the settings XML, and the
            // subscriptions below would then throw, so these keys must stay in that file.
            Preference logoutPreference = FindPreference("LOGOUT");
            Preference referralPreference = FindPreference("REFERRAL_NAME");
            Preference paypalPreference = FindPreference("PAYPAL");

            logoutPreference.PreferenceClick += OnLogoutClick;
            referralPreference.PreferenceChange += OnReferralChanged;
            paypalPreference.PreferenceChange += OnPaypalChanged;
        }

        /// <summary>
        /// The handler is async void. It returns to the preference at the first await, so the new
        /// value is stored before the server replies.
        /// </summary>
        private async void OnPaypalChanged(object sender, Preference.PreferenceChangeEventArgs e)
        {
            try
            {
                // Blank or whitespace-only entries skip the server call and leave the stored value
                // as entered.
                if (string.IsNullOrWhiteSpace(e.NewValue.ToString()))
                    return;

                bool updateSuccessful = await ApiManager.Instance.UpdatePaypal(e.NewValue.ToString());

                // This runs after the await, once the change is already saved. Writing an empty
                // string through SettingsHelper therefore overwrites the rejected value under the
                // same PAYPAL key.
                if (!updateSuccessful)
                    SettingsHelper.PayPal = string.Empty;
            }
            catch (CodifiedException ex)
            {
                // Only CodifiedException is caught here. ErrorHelper maps its code to user-facing
                // text.
                Toast.MakeText(Application.Context,
                               ErrorHelper.GetErrorFromCode(ex.Code),
                               ToastLength.Long).Show();
            }
        }

        private async void OnReferralChanged(object sender, Preference.PreferenceChangeEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(e.NewValue.ToString()))
                    return;

                bool updateSuccessful = await ApiManager.Instance.UpdateReferral(e.NewValue.ToString());

                // As with PayPal, a server rejection empties the REFERRAL_NAME value that was just
                // saved.
                if (!updateSuccessful)
                    SettingsHelper.ReferralName = string.Empty;
            }
            catch (CodifiedException ex)
            {
                Toast.MakeText(Application.Context,
                               ErrorHelper.GetErrorFromCode(ex.Code),
                               ToastLength.Long).Show();
            }
        }

        private void OnLogoutClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            // Emptying both credentials makes the splash screen's blank check send the user to
            // registration on the next launch, without a login call.
            SettingsHelper.UserAlias = string.Empty;
            SettingsHelper.UserPassword = string.Empty;

            Intent intent = new Intent(Application.Context, typeof(RegisterActivity));
            // ClearTask together with NewTask removes every activity in the task, so Back cannot
            // return to the logged-in screens.
            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            StartActivity(intent);
        }
    }

    public class ExtendedEditTextPreference : EditTextPreference
    {
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                // Each Text assignment also sets Summary, so the current value appears under the
                // preference title.
                Summary = value;
            }
        }

        public ExtendedEditTextPreference(Context context) : base(context)
        {
        }

        public ExtendedEditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ExtendedEditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ExtendedEditTextPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// This constructor lets the Xamarin runtime wrap an existing Java instance of the
        /// preference.
        /// </summary>
        protected ExtendedEditTextPreference(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

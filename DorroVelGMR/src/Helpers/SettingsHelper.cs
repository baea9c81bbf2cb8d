/*
 * Wraps the app's default shared preferences in static properties, each reading or writing one
 * string key and committing at once. Dates are stored as DateTime.ToString() text and read back
 * with DateTime.Parse, so both use the current culture. An unset date reads as default(DateTime),
 * and string getters return null when their key is absent.
 */
using System;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Views.InputMethods;
using DorroVel.GMR.Api;

namespace DorroVel.GMR.Helpers
{
    public class SettingsHelper
    {
        /// <summary>
        /// Loaded once in the static constructor from Application.Context, so the first property
        /// access needs the Android application to exist.
        /// </summary>
        static ISharedPreferences _settings;

        static SettingsHelper()
        {
            _settings = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
        }

        public static DateTime TipsLocalUpdate
        {
            // The fallback is the default date formatted the same way, so Parse always gets a date
            // string even before any value is saved.
            get { return DateTime.Parse(_settings.GetString("TIPS_LOCAL_UPDATE", default(DateTime).ToString())); }
            set
            {
                ISharedPreferencesEditor editor = _settings.Edit();
                editor.PutString("TIPS_LOCAL_UPDATE", value.ToString());
                // Commit writes synchronously, so the value is stored before the setter returns.
                editor.Commit();
            }
        }

        /// <summary>
        /// Set at launch from the server state's tip-list timestamp. It is stored under a different
        /// key from TipsLocalUpdate, so the two can be compared.
        /// </summary>
        public static DateTime TipsServerUpdate
        {
            get { return DateTime.Parse(_settings.GetString("TIPS_UPDATE", default(DateTime).ToString())); }
            set
            {
                ISharedPreferencesEditor editor = _settings.Edit();
                editor.PutString("TIPS_UPDATE", value.ToString());
                editor.Commit();
            }
        }

        public static string UserAlias
        {
            // Null means never set. Logout stores an empty string instead, so callers should test
            // for blank rather than only for null.
            get { return _settings.GetString("GMR_USER_ALIAS", null); }
            set
            {
                ISharedPreferencesEditor editor = _settings.Edit();
                editor.PutString("GMR_USER_ALIAS", value);
                editor.Commit();
            }
        }

        public static string UserPassword
        {
            get { return _settings.GetString("GMR_USER_PASSWORD", null); }
            set
            {
                ISharedPreferencesEditor editor = _settings.Edit();
                editor.PutString("GMR_USER_PASSWORD", value);
                editor.Commit();
            }
        }

        public static string ReferralName
        {
            // The settings screen edits a preference with this same key, so this property and that
            // screen read and write the same stored value.
            get { return _settings.GetString("REFERRAL_NAME", null); }
            set
            {
                ISharedPreferencesEditor editor = _settings.Edit();
                editor.PutString("REFERRAL_NAME", value);
                editor.Commit();
            }
        }

        public static string PayPal
        {
            get { return _settings.GetString("PAYPAL", null); }
            set
            {
                ISharedPreferencesEditor editor = _settings.Edit();
                editor.PutString("PAYPAL", value);
                editor.Commit();
            }
        }

        public static string Tips
        {
            get { return _settings.GetString("TIPS", null); }
            set
            {
                ISharedPreferencesEditor editor = _settings.Edit();
                editor.PutString("TIPS", value);
                editor.Commit();
            }
        }
    }
}

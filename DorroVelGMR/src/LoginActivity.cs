/*
 * Signs a user in. The button handler sends the typed alias and password to ApiManager. On success
 * it stores both in the default shared preferences and replaces the task with MainActivity. Any
 * rejection is shown as a localized toast.
 */
namespace DorroVel.GMR {
	using System;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Preferences;
	using Android.Support.V7.App;
	using Android.Widget;
	using Api;

	using Helpers;
	using DorroVel.GMR.Shared;

	[Activity(Theme="@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
	public class LoginActivity : AppCompatActivity {
		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_login);

			var loginButton = this.FindViewById<Button>(Resource.Id.loginButton);
			loginButton.Click += this.OnloginButtonClick;
		}

		private async void OnloginButtonClick(object sender, EventArgs e) {
			var aliasInput = this.FindViewById<EditText>(Resource.Id.aliasInput);
			var pswdInput = this.FindViewById<EditText>(Resource.Id.pswdInput);

			try {
				var result = await ApiManager.Instance.Login(aliasInput.Text, pswdInput.Text);
				if (result) {
					var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
					var editor = preferences.Edit();
					editor.PutString("GMR_USER_ALIAS", aliasInput.Text);
					editor.PutString("GMR_USER_PASSWORD", pswdInput.Text);
					// Commit writes synchronously, so the stored credentials are in place before
					// MainActivity starts.
					editor.Commit();

					var intent = new Intent(Application.Context, typeof(MainActivity));
					// NewTask together with ClearTask empties the back stack, so Back from the
					// main screen cannot return to this login screen.
					intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
					this.StartActivity(intent);
				} else {
					// A false result is turned into the same coded exception the API throws, so
					// both failure paths share the toast below.
					throw new CodifiedException(ErrorCode.LoginFailed);
				}
			} catch (CodifiedException ex) {
				Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
			}
		}
	}
}

/*
 * Creates an account. The register handler checks the form locally, calls the API to register,
 * then logs in with the same credentials. It then saves them through SettingsHelper and replaces
 * the task with MainActivity. The other button opens the login screen.
 */
namespace DorroVel.GMR {
	using System;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Support.V7.App;
	using Android.Widget;
	using Api;

	using Helpers;
	using DorroVel.GMR.Shared;

	[Activity(Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
	public class RegisterActivity : AppCompatActivity {
		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_register);

			var alreadyRegisteredButton = this.FindViewById<Button>(Resource.Id.alreadyRegisteredButton);
			var registerButton = this.FindViewById<Button>(Resource.Id.registerButton);
			
			alreadyRegisteredButton.Click += this.OnAlreadyRegisteredButtonClick;
			registerButton.Click += this.OnRegisterButtonClick;
		}

		private async void OnRegisterButtonClick(object sender, EventArgs e) {
			var aliasInput = this.FindViewById<EditText>(Resource.Id.aliasInput);
			var pswdInput = this.FindViewById<EditText>(Resource.Id.pswdInput);
			var pswdConfirmInput = this.FindViewById<EditText>(Resource.Id.pswdConfirmInput);
			var refInput = this.FindViewById<EditText>(Resource.Id.refInput);

			// Checks run in this order and stop at the first failure, so mismatched passwords are
			// reported before an empty alias. "abc" typed twice passes the first three checks and
			// fails on length, while six spaces are caught as empty before the length check.
			if (pswdInput.Text != pswdConfirmInput.Text) {
				Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.registerActivity_errorMessage_passwordNotMatch), ToastLength.Long).Show();
				return;
			}

			if (string.IsNullOrWhiteSpace(aliasInput.Text)) {
				Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.registerActivity_errorMessage_aliasEmpty), ToastLength.Long).Show();
				return;
			}

			if (string.IsNullOrWhiteSpace(pswdInput.Text)) {
				Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.registerActivity_errorMessage_passwordEmpty), ToastLength.Long).Show();
				return;
			}

			if (pswdInput.Text.Length < 6) {
				Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.registerActivity_errorMessage_passwordTooShort), ToastLength.Long).Show();
				return;
			}

			try {
				// The referral text is passed as typed, even when empty.
				var result = await ApiManager.Instance.Register(aliasInput.Text, pswdInput.Text, refInput.Text);
				// A false result from either register or login ends silently with no toast; only
				// coded exceptions show a message.
				if (result) {
					var loginResult = await ApiManager.Instance.Login(aliasInput.Text, pswdInput.Text);
					if (loginResult) {
						SettingsHelper.UserAlias = aliasInput.Text;
						SettingsHelper.UserPassword = pswdInput.Text;
						var intent = new Intent(Application.Context, typeof(MainActivity));
						// Clearing the task keeps Back from returning to registration.
						intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
						this.StartActivity(intent);
					}
				}
			} catch (CodifiedException ex) {
				Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
			}
		}

		private void OnAlreadyRegisteredButtonClick(object sender, EventArgs e) {
			// A plain StartActivity leaves this screen on the back stack beneath the login screen.
			this.StartActivity(new Intent(Application.Context, typeof(LoginActivity)));
		}
	}
}

/*
 * Displays the maintenance layout and nothing more: the activity inflates its view, keeps no state
 * and attaches no handlers, locked to portrait like the other screens.
 */
namespace DorroVel.GMR {
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Support.V7.App;
	using Android.Widget;
	using Api;

	[Activity(Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
	public class MaintenanceActivity : AppCompatActivity {
		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_maintenance);
		}
	}
}

/*
 * Decides the first screen at launch. It fetches the server state, stores the tip-list timestamp
 * and shows any landing message. It then stops on maintenance or a client version that is too old.
 * Otherwise it logs in with the stored credentials, opening MainActivity on success and
 * RegisterActivity in every other case. Timeouts are retried after a delay, and other coded errors
 * only show a toast.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using DorroVel.GMR.Api;
using DorroVel.GMR.Dto;
using DorroVel.GMR.Helpers;
using DorroVel.GMR.Shared;

namespace DorroVel.GMR
{
    [Activity(Theme = "@style/Splash",
              NoHistory = true,
              MainLauncher = true,
              ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : Activity
    {
        /// <summary>
        /// Compared with the server's MinClientVersion. For example, a minimum of 1.3 exceeds 1.2
        /// and blocks the app.
        /// </summary>
        const float _version = 1.2f;
        /// <summary>
        /// Counts timeouts across retries. It is not reset, so the count carries over if OnResume
        /// runs InitApi again on the same instance.
        /// </summary>
        private int _initTry;

        protected override void OnResume()
        {
            base.OnResume();

            // InitApi is async void, so OnResume returns immediately while the server calls
            // continue.
            InitApi();
        }

        private async void InitApi()
        {
            try
            {
                ServerStateDto serverState = await ApiManager.Instance.RetrieveServerState();

                // TipListUpdate is nullable; when it is null, the previously stored timestamp is
                // kept.
                if (serverState.TipListUpdate != null)
                    SettingsHelper.TipsServerUpdate = serverState.TipListUpdate.Value;

                if (!string.IsNullOrWhiteSpace(serverState.LandingMessage))
                    Toast.MakeText(Application.Context, serverState.LandingMessage, ToastLength.Long).Show();

                if (serverState.IsInMaintenance)
                {
                    StartActivity(new Intent(Application.Context, typeof(MaintenanceActivity)));
                    // Zero animation ids suppress the transition. NoHistory on the attribute also
                    // removes the splash from the back stack once the user leaves it.
                    OverridePendingTransition(0, 0);
                    return;
                }

                if (serverState.MinClientVersion > _version)
                {
                    Toast.MakeText(Application.Context,
                                   Application.Context.Resources.GetString(Resource.String.UpdateRequired),
                                   ToastLength.Long).Show();

                    // No navigation happens here; the splash stays open showing only the toast.
                    return;
                }

                string alias = SettingsHelper.UserAlias;
                string password = SettingsHelper.UserPassword;

                // Blank credentials, such as those written by logout, go straight to registration
                // without calling the server.
                if (string.IsNullOrWhiteSpace(alias) || string.IsNullOrWhiteSpace(password))
                {
                    StartActivity(new Intent(Application.Context, typeof(RegisterActivity)));
                    OverridePendingTransition(0, 0);
                    return;
                }

                bool loginSuccessful = await ApiManager.Instance.Login(alias, password);

                if (loginSuccessful)
                {
                    StartActivity(new Intent(Application.Context, typeof(MainActivity)));
                    OverridePendingTransition(0, 0);
                    return;
                }

                // Reached only when Login returns false.
                StartActivity(new Intent(Application.Context, typeof(RegisterActivity)));
                OverridePendingTransition(0, 0);
            }
            catch (CodifiedException ex)
            {
                // Here we check for specific errors.
                if (ex.Code == ErrorCode.TimeOut)
                {
                    // A timeout is shown with the generic technical-error text, not the text for
                    // its own code.
                    Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ErrorCode.TechnicalError), ToastLength.Long).Show();

                    // We try again after six seconds, up to five attempts in total.
                    _initTry++;

                    await Task.Delay(6000);
                    
                    // The counter is incremented before this check. The fifth timeout sets it to 5
                    // and ends the retries, while counts 1 to 4 each start another call.
                    if (_initTry < 5)
                        InitApi();
                }
                else
                {
                    Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
                }
            }
        }
    }
}

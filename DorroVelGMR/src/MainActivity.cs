/*
 * Drives the raffle screen. OnCreate loads raffle and user data one after the other, starts a tip
 * rotation and a 55-minute re-login timer, renders through UpdateUi and wires the claim flow. A
 * claim disables the button, shows a busy overlay and asks AdHandler for an ad. AdPrinted then
 * claims a ticket and re-renders, while NoAdAvailable or an API error restores the button. The two
 * DTO fields are the shared state read and changed by UpdateUi, the countdown and the claim
 * handlers, and timer callbacks reach views only through RunOnUiThread.
 */
namespace DorroVel.GMR {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Support.Design.Widget;
	using Android.Support.V7.App;
	using Android.Views;
	using Android.Widget;
	using Api;

	using Core;
	using Dto;
	using Helpers;
	using Newtonsoft.Json;
	using DorroVel.GMR.Ad;
	using DorroVel.GMR.Shared;

	[Activity(Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]
	public class MainActivity : AppCompatActivity {
		/// <summary>
		/// Per-second countdown created by StartCountdown; its own tick stops it once 15 minutes
		/// have passed since the last claim.
		/// </summary>
		private Timer _countDownTimer;
		private Timer _reconnectTimer;
		private Timer _tipTimer;
		private Button _claimButton;
		/// <summary>
		/// Null when the matching fetch failed; UpdateUi draws nothing until both this and the user
		/// DTO are set.
		/// </summary>
		private RaffleDto _raffleInfos;
		private UserInfoDto _userInfos;
	    private AdHandler _adHandler;

	    private View _busyIndicator;
		
		private ViewFader _busyIndicatorFader;
		private ViewFader _tipFader;
		private FloatingActionButton _settingsButton;

		protected override async void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);
			this.SetContentView(Resource.Layout.activity_main);
			
			// Reconnect timer, every 55min
			_reconnectTimer = new Timer(this.OnReconnectTimerTick, null, TimeSpan.FromMinutes(55), TimeSpan.FromMinutes(55));
			
			_claimButton = this.FindViewById<Button>(Resource.Id.claimButton);
			_busyIndicator = this.FindViewById<RelativeLayout>(Resource.Id.busyIndicator);
			_settingsButton = this.FindViewById<FloatingActionButton>(Resource.Id.settingsButton);

			_busyIndicatorFader = new ViewFader(_busyIndicator);
			_tipFader = new ViewFader(this.FindViewById<LinearLayout>(Resource.Id.tipLayout));
			
			// Either fetch returns null after showing a toast instead of throwing, so OnCreate
			// continues and UpdateUi decides whether there is anything to render.
			_raffleInfos = await this.RefreshRaffleInformations();
			_userInfos = await this.RefreshUserInformations();

		    // Not awaited: tips load in the background while the rest of OnCreate continues.
		    RetrieveTips();

		    if (_userInfos != null) {
		        // A user not flagged for the current raffle is shown the outcome of the previous
		        // draw in a dialog.
		        if (!_userInfos.IsCurrentRaffle) {
		            ShowPreviousRaffleSummary();
		        }

		        SettingsHelper.ReferralName = _userInfos.Referral;
		        SettingsHelper.PayPal = _userInfos.Paypal;
		    }

		    this.UpdateUi();
			
			// Handlers are attached only after the awaited loads, so taps made while data is
			// loading do nothing.
			_claimButton.Click += this.OnClaimButtonClick;
			_settingsButton.Click += this.OnSettingsClick;

            Com.Adcolony.Sdk.AdColony.Configure(this, "YOUR_ADCOLONY_APP_ID", new[] { "YOUR_ADCOLONY_ZONE_ID" });

		    _adHandler = new AdHandler();

		    // AdPrinted continues a claim; NoAdAvailable undoes the UI changes made when the claim
		    // started.
		    _adHandler.AdPrinted += this.OnAdPrinted;
            _adHandler.NoAdAvailable += this.OnNoAdAvailable;
		}

        private async void RetrieveTips() {
            try {
                List<TipDto> tips;
                var tipListServerUpdate = SettingsHelper.TipsServerUpdate;
                var tipListLocalUpdate = SettingsHelper.TipsLocalUpdate;
                // The cached list is reused while the local update marker matches the server one.
                // A mismatch downloads the list, records the new marker and stores the list as
                // JSON for the next start.
                if (tipListServerUpdate != tipListLocalUpdate) {
                    var source = Application.Context.Resources.GetString(Resource.String.mainActivity_tipServerUrl);
                    tips = await ApiManager.Instance.RetrieveTips(source);

                    SettingsHelper.TipsLocalUpdate = tipListServerUpdate;
                    SettingsHelper.Tips = JsonConvert.SerializeObject(tips);
                } else {
                    tips = JsonConvert.DeserializeObject<List<TipDto>>(SettingsHelper.Tips);
                }

                TipHelper.RegisterTips(tips);

                // A zero due time shows the first tip at once, then a new tip every 15 seconds.
                _tipTimer = new Timer(this.OnTipTick, null, TimeSpan.Zero, TimeSpan.FromSeconds(15));
            } catch (CodifiedException ex) {
                Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
            }
        }

        private async void ShowPreviousRaffleSummary() {
	        try {
	            var previousRaffle = await ApiManager.Instance.RetrievePreviousRaffleInformations();

	            var builder = new Android.App.AlertDialog.Builder(this);
	            builder.SetView(this.LayoutInflater.Inflate(Resource.Layout.dialog_raffleSummary,null));
	            var dialog = builder.Create();
	            // The dialog is shown before its fields are looked up, because its inflated
	            // content is reached through the dialog itself.
	            dialog.Show();

                var ticketCountField = dialog.FindViewById<TextView>(Resource.Id.ticketCount);
	            var userTicketField = dialog.FindViewById<TextView>(Resource.Id.userTicket);
	            var gainField = dialog.FindViewById<TextView>(Resource.Id.gain);

	            ticketCountField.Text = previousRaffle.TicketCount.ToString();
	            userTicketField.Text = previousRaffle.Draws.First().TicketNumber.ToString();
	            // The first draw decides the message: the winner text when its alias equals the
	            // current user's, otherwise the defeat text, both formatted with the previous
	            // raffle's gain.
	            gainField.Text = previousRaffle.Draws.First().UserAlias == _userInfos.Alias 
	                ? string.Format(Application.Context.Resources.GetString(Resource.String.mainActivity_summary_winnerMessage), previousRaffle.Gain) 
	                : string.Format(Application.Context.Resources.GetString(Resource.String.mainActivity_summary_defeatMessage), previousRaffle.Gain);
	        } catch (CodifiedException ex) {
	            Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
	        }
	    }

		private void OnTipTick(object state) {
			// Timer callbacks fire on a pool thread, hence the switch to the UI thread. The
			// fade-out is awaited so the text changes while the panel is hidden.
			this.RunOnUiThread(async () => {
				await _tipFader.FadeOut();

				var titleField = this.FindViewById<TextView>(Resource.Id.tipTitle);
				var contentField = this.FindViewById<TextView>(Resource.Id.tipContent);

				var tip = TipHelper.GetNextTip();
				titleField.Text = tip.Title;
				contentField.Text = tip.Content;
				_tipFader.FadeIn();
			});
		}

		/// <summary>
		/// Logs in again with the stored credentials on a pool thread; the result is ignored, and
		/// only the failure toast is moved to the UI thread.
		/// </summary>
		private async void OnReconnectTimerTick(object state) {
            try {
                var alias = SettingsHelper.UserAlias;
                var password = SettingsHelper.UserPassword;

                await ApiManager.Instance.Login(alias, password);
            } catch (CodifiedException ex) {
                this.RunOnUiThread(() => Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show());
            }
        }

		private void OnClaimButtonClick(object sender, EventArgs eventArgs) {
		    // Disabling first blocks repeated taps while an ad loads; UpdateUi or the failure
		    // handlers decide the button's state afterwards.
		    _claimButton.Enabled = false;

            // Show loading indicator
			_busyIndicatorFader.FadeIn();

            _adHandler.InitAd();
		}

	    private void OnSettingsClick(object sender, EventArgs e) {
            this.StartActivity(typeof(SettingsActivity));
        }

		/// <summary>
		/// Returns null instead of throwing on an API error, after showing a toast, so callers must
		/// handle null.
		/// </summary>
		internal async Task<RaffleDto> RefreshRaffleInformations() {
			try {
				return await ApiManager.Instance.RetrieveRaffleInformations();
			} catch (CodifiedException ex) {
		        Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
                return null;
			}
		}

		internal async Task<UserInfoDto> RefreshUserInformations() {
			try {
				return await ApiManager.Instance.RetrieveUserInformations();
			} catch (CodifiedException ex) {
                Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
                return null;
            }
        }

		internal void UpdateUi() {
			if (_raffleInfos == null || _userInfos == null) {
				return;
			}

			// Gain
			var gainField = this.FindViewById<TextView>(Resource.Id.gainTextView);
			gainField.Text = string.Format("${0}", _raffleInfos.Gain);
			
			// Time left
			var timeLeftField = this.FindViewById<TextView>(Resource.Id.timeLeftTextView);
			// Example: 3.5 days left gives TotalDays above 2, which rounds away from zero to 4
			// days. 30 hours fails the day test but passes the hour test, showing 30. Under 2
			// hours, or already past the end date while still active, falls to a fixed minutes
			// message with no number.
			var timeLeft = _raffleInfos.EndDate - DateTime.UtcNow;
			if (!_raffleInfos.IsActive) {
				timeLeftField.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_raffle_timeleft_inactiveRaffle);
			} else if (timeLeft.TotalDays > 2) {
				timeLeftField.Text = string.Format(Application.Context.Resources.GetString(Resource.String.mainActivity_raffle_timeleft_days), Math.Round(timeLeft.TotalDays, 0, MidpointRounding.AwayFromZero));
			} else if (timeLeft.TotalHours > 2) {
				timeLeftField.Text = string.Format(Application.Context.Resources.GetString(Resource.String.mainActivity_raffle_timeleft_hours), Math.Round(timeLeft.TotalHours, 0, MidpointRounding.AwayFromZero));
			} else {
				timeLeftField.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_raffle_timeleft_minutes);
			}

			// Tickets
			var ticketsField = this.FindViewById<TextView>(Resource.Id.ticketsTextView);
			// Only counts above one use the plural word, so 0 and 1 both take the singular.
			var inPlural = _userInfos.TicketCount > 1
				? Application.Context.Resources.GetString(Resource.String.mainActivity_mytickets_tickets_plural)
				: Application.Context.Resources.GetString(Resource.String.mainActivity_mytickets_tickets_single);
			ticketsField.Text = string.Format("{0} {1}", _userInfos.TicketCount, inPlural);

			// Chances
			if (_userInfos.TicketCount > 0) {
				var chancesTopField = this.FindViewById<TextView>(Resource.Id.chancesTopTextView);
				var chancesMiddleField = this.FindViewById<TextView>(Resource.Id.chancesMiddleTextView);
				var chancesBottomField = this.FindViewById<TextView>(Resource.Id.chancesBottomTextView);

				// The cast keeps the ratio fractional. For example, 3 of 500 tickets gives 0.006,
				// below 1%, so the middle field shows 500 / 3. 20 of 400 gives 0.05, shown as
				// "5%". Math.Round without a mode rounds midpoints to even, so 2.5% shows as 2%.
				var userRatio = (double)_userInfos.TicketCount / _raffleInfos.TicketCount;
				if (userRatio < 0.01) {
					chancesTopField.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_mytickets_chances_topTextOneLot);
					chancesMiddleField.Text = (_raffleInfos.TicketCount / _userInfos.TicketCount).ToString();
					chancesBottomField.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_mytickets_chances_bottomTextOneLot);
				} else {
					chancesTopField.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_mytickets_chances_topTextManyLots);
					chancesMiddleField.Text = string.Format("{0}%", Math.Round(userRatio * 100, 0));
					chancesBottomField.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_mytickets_chances_bottomTextManyLots);
				}
			} else {
				// With no tickets only the top field is set; the middle and bottom fields keep
				// their previous text.
				var chancesTopField = this.FindViewById<TextView>(Resource.Id.chancesTopTextView);
				chancesTopField.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_mytickets_chances_aloneMessage);
			}

			// Claim button
			if (!_raffleInfos.IsActive) {
				_claimButton.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_tryAgainButton_stoppedRaffle);
				_claimButton.Enabled = false;
			} else if (!_userInfos.LastClaim.HasValue || (DateTime.UtcNow - _userInfos.LastClaim.Value) > TimeSpan.FromMinutes(15)) {
				_claimButton.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_tryAgainButton_ready);
				_claimButton.Enabled = true;
			} else {
				_claimButton.Enabled = false;
				this.StartCountdown();
			}

			// Hide loading indicator
			_busyIndicatorFader.FadeOut();
		}

		private void StartCountdown() {
			// Zero due time and a 1000 ms period, so the button text updates immediately and then
			// every second.
			_countDownTimer = new Timer(this.TimerTick, null, 0, 1000);
		}

		private void TimerTick(object state) {
			// LastClaim has a value here because StartCountdown is only reached from the branch
			// where HasValue was true.
			var sinceLastClaim = DateTime.UtcNow - _userInfos.LastClaim.Value;
			if (sinceLastClaim >= TimeSpan.FromMinutes(15)) {
				// Change with Infinite for both arguments stops further ticks without disposing
				// the timer.
				_countDownTimer.Change(Timeout.Infinite, Timeout.Infinite);
				this.RunOnUiThread(() => {
					_claimButton.Text = Application.Context.Resources.GetString(Resource.String.mainActivity_tryAgainButton_ready);
					_claimButton.Enabled = true;
				});
			} else {
				this.RunOnUiThread(() => {
					// Remaining time is 15 minutes minus elapsed: 4 min 30 s since the claim shows
					// 10:30 in mm:ss.
					_claimButton.Text = TimeSpan.FromTicks(TimeSpan.FromMinutes(15).Ticks - sinceLastClaim.Ticks).ToString("mm\\:ss");
				});
			}
		}

	    /// <summary>
	    /// Raised by AdHandler once an ad has been shown. It claims a ticket, merges the returned
	    /// numbers into both DTOs instead of fetching them again, then re-renders on the UI thread.
	    /// </summary>
	    private async void OnAdPrinted(object sender, EventArgs eventArgs) {
	        try {
	            var claim = await ApiManager.Instance.ClaimTicket();
	            
	            _raffleInfos.Gain = claim.RaffleGain;
	            _raffleInfos.TicketCount = claim.RaffleTicketCount;
	            // The user's new tickets are added to the local total, while the raffle totals
	            // above are replaced by the server's values.
	            _userInfos.TicketCount = _userInfos.TicketCount + claim.TicketCount;
                _userInfos.LastClaim = claim.CreationDate;
                this.RunOnUiThread(() => {
                    this.UpdateUi();
                });
            } catch (CodifiedException ex) {
	            Toast.MakeText(Application.Context, ErrorHelper.GetErrorFromCode(ex.Code), ToastLength.Long).Show();
                this.RunOnUiThread(() => {
	                _busyIndicatorFader.FadeOut();
	                _claimButton.Enabled = true;
	            });
            }
	    }

	    /// <summary>
	    /// Reverses the changes made by OnClaimButtonClick so the user can try again.
	    /// </summary>
	    private void OnNoAdAvailable(object sender, EventArgs eventArgs) {
            this.RunOnUiThread(() => {
                Toast.MakeText(Application.Context, Application.Context.Resources.GetString(Resource.String.mainActivity_errorMessge_noAdFound), ToastLength.Long).Show();
                _busyIndicatorFader.FadeOut();
                _claimButton.Enabled = true;
            });
        }
    }
}

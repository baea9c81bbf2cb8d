/*
 * Drives the app end to end through Phone. Each test starts the app on a fresh data folder, or
 * restarts it on Phone.DataDir to check what survives a restart. It then sends taps and typing as
 * device commands and waits for lines in the output or the screen dump. Some steps call ApiManager
 * directly against the same in-memory server, either to set up users beforehand or to read back
 * what the app sent.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DorroVel.GMR.Api;
using Xunit;

namespace DorroVel.GMR.Tests
{
    /// <summary>One test a job of the app, driven on the device as a user would.</summary>
    public class JobTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test. It
        /// restores what earlier tests changed: Maintenance, RaffleMinutes, TipsFile and the ad
        /// fill.
        /// </summary>
        public JobTests() => Phone.Reset();

        [Fact]
        public void StartShowsTheLandingMessageAndOpensRegistrationWithoutCredentials()
        {
            Phone.Start();
            // "Welcome" is the LandingMessage that Phone.Reset sets and the server returns in
            // ServerState.
            Phone.WaitFor("toast: Welcome");
            Phone.WaitFor("activity: RegisterActivity");
        }

        [Fact]
        public void RegisteringOpensTheMainScreenAndTheNextStartLogsIn()
        {
            Phone.Register();
            Phone.Start(Phone.DataDir);
            Phone.WaitFor("activity: MainActivity");
            // Phone.Start gives each start a new StringWriter, so Output holds only the second
            // start's lines.
            Assert.DoesNotContain("RegisterActivity", Phone.Output);
        }

        [Fact]
        public async Task LoginOpensTheMainScreenAndSavesTheCredentials()
        {
            var alias = Phone.NewAlias();
            // The user is registered through the API rather than the device, so the fresh data
            // folder of the next Start holds no credentials.
            await ApiManager.Instance.Register(alias, "secret1", null);
            Phone.Start();
            Phone.WaitFor("activity: RegisterActivity");
            Phone.Do("tap alreadyRegisteredButton");
            Phone.WaitFor("activity: LoginActivity");
            Phone.Do("type aliasInput " + alias, "type pswdInput wrong12", "tap loginButton");
            // The wrong password makes the server's Authenticate throw UserNotFound (a 400). The
            // app shows its generic message for it.
            Phone.WaitFor("toast: Something went wrong, please try again later.");
            Phone.Do("type pswdInput secret1", "tap loginButton");
            Phone.WaitFor("activity: MainActivity");
            Phone.Start(Phone.DataDir);
            Phone.WaitFor("activity: MainActivity");
        }

        [Fact]
        public void MainScreenShowsTheRaffle()
        {
            // 10080 minutes is 7 days. NewRaffle opens a raffle with no tickets and a $0 gain,
            // which gives the values below.
            Phone.NewRaffle("10080");
            Phone.Register();
            var screen = Phone.Screen();
            Assert.Contains("gainTextView: $0\n", screen);
            Assert.Contains("timeLeftTextView: 7 days left", screen);
            Assert.Contains("ticketsTextView: 0 ticket\n", screen);
            Assert.Contains("chancesTopTextView: Claim a ticket to take part", screen);
            Assert.Contains("claimButton: Claim a ticket\n", screen);
        }

        [Fact]
        public void TipsComeFromTheCacheUntilTheServerDateChanges()
        {
            Phone.Register();
            Phone.WaitFor("tipTitle: ", onScreen: true);
            var date = File.GetLastWriteTimeUtc(Phone.Tips);
            // Only the titles change, and the write time is put back. The server's TipListUpdate
            // comes from the file's last write time, so the app sees no new date and keeps its
            // cached tips.
            File.WriteAllText(Phone.Tips, File.ReadAllText(Phone.Tips).Replace("\"Title\": \"", "\"Title\": \"New: "));
            File.SetLastWriteTimeUtc(Phone.Tips, date);
            Phone.Start(Phone.DataDir);
            Phone.WaitFor("tipTitle: ", onScreen: true);
            Assert.DoesNotContain("New: ", Phone.Screen());

            // A write time one minute later changes TipListUpdate, so the next start must fetch
            // the edited tips.
            File.SetLastWriteTimeUtc(Phone.Tips, date.AddMinutes(1));
            Phone.Start(Phone.DataDir);
            Phone.WaitFor("tipTitle: New: ", onScreen: true);
        }

        [Fact]
        public void ClaimShowsTheAdAndAddsATicket()
        {
            Phone.NewRaffle("10080");
            Phone.Register();
            Phone.Do("tap claimButton");
            Phone.WaitFor("ad: shown");
            Phone.WaitFor("ticketsTextView: 1 ticket", onScreen: true);
            var screen = Phone.Screen();
            // The raffle starts at a gain of 0 and each claim adds GainPerTicket. Reset leaves
            // that setting untouched, so one ticket gives 0.5 from the server's own settings.
            Assert.Contains("gainTextView: $0.5", screen);
            // The single ticket is the only one in the raffle, so the chance is 100%.
            Assert.Contains("chancesMiddleTextView: 100%", screen);
            // The button counts down the server's 15-minute wait. The regex accepts 15:xx or
            // 14:xx, allowing for time passing before the screen dump.
            Assert.Matches(@"claimButton: 1[45]:\d\d \[disabled\]", screen);
        }

        [Fact]
        public void LastRaffleSummaryShowsTheDraw()
        {
            Phone.NewRaffle("10080");
            Phone.Register();
            Phone.Do("tap claimButton");
            Phone.WaitFor("ticketsTextView: 1 ticket", onScreen: true);
            // At 0 minutes, EndDate equals StartDate. The restart's first request makes
            // UpdateRaffle draw from the single ticket (index 0, shown as ticket 1) and move it to
            // last.
            Phone.Set("RaffleMinutes", "0");
            Phone.Start(Phone.DataDir);
            Phone.WaitFor("dialog:", onScreen: true);
            var screen = Phone.Screen();
            Assert.Contains("ticketCount: 1\n", screen);
            Assert.Contains("userTicket: 1\n", screen);
            Assert.Contains("gain: You won $0.5!", screen);
        }

        [Fact]
        public async Task SettingsSendThePaypalAndShowTheReferral()
        {
            var friend = Phone.NewAlias();
            await ApiManager.Instance.Register(friend, "secret1", null);
            // The friend's alias goes into refInput. The server's Register resolves it with Find
            // and stores it as the referral.
            Phone.Register(friend);
            Phone.Do("tap settingsButton");
            Phone.WaitFor("REFERRAL_NAME: Referral - " + friend, onScreen: true);
            Phone.Do("type PAYPAL me@pay.example");
            // The Paypal reaches the server asynchronously, so this polls up to 50 times 100 ms
            // apart (about 5 s) before the final check.
            for (var i = 0; i < 50 && (await ApiManager.Instance.RetrieveUserInformations()).Paypal == null; i++) await Task.Delay(100);
            Assert.Equal("me@pay.example", (await ApiManager.Instance.RetrieveUserInformations()).Paypal);
        }

        [Fact]
        public void LogoutClearsTheBackStackAndTheNextStartOpensRegistration()
        {
            Phone.Register();
            Phone.Do("tap settingsButton");
            Phone.WaitFor("activity: SettingsActivity");
            Phone.Do("tap LOGOUT");
            Phone.WaitFor("activity: RegisterActivity");
            Phone.Do("back");
            // Back on RegisterActivity closes the app, which shows that logout left no earlier
            // activity below it.
            Phone.WaitFor("activity: (closed)");
            Phone.Start(Phone.DataDir);
            Phone.WaitFor("activity: RegisterActivity");
        }

        [Fact]
        public void MaintenanceOpensTheMaintenanceScreen()
        {
            Phone.Set("Maintenance", "true");
            Phone.Start();
            Phone.WaitFor("activity: MaintenanceActivity");
        }
    }
}

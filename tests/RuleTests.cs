/*
 * Checks the single rules behind the jobs: form validation, the version gate, a refused saved
 * login, refused claims, unfilled ads, how ApiManager maps HTTP failures, the helpers' messages
 * and tip order, and the raffle screen texts for given lengths and ticket counts. Like JobTests,
 * it drives the device through Phone, which runs against the in-memory server, and resets the
 * settings before each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Com.Adcolony.Sdk;
using DorroVel.GMR.Api;
using DorroVel.GMR.Dto;
using DorroVel.GMR.Helpers;
using DorroVel.GMR.Shared;
using Xunit;

namespace DorroVel.GMR.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        public RuleTests() => Phone.Reset();

        [Theory]
        [InlineData("bob", "secret1", "secret2", "The passwords do not match.")]
        [InlineData("", "secret1", "secret1", "Please enter an alias.")]
        [InlineData("bob", "", "", "Please enter a password.")]
        [InlineData("bob", "abc", "abc", "The password needs at least 6 characters.")]
        public void RegistrationChecksTheEntries(string alias, string password, string confirmation, string message)
        {
            Phone.Start();
            Phone.WaitFor("activity: RegisterActivity");
            Phone.Do("type aliasInput " + alias, "type pswdInput " + password, "type pswdConfirmInput " + confirmation, "tap registerButton");
            Phone.WaitFor("toast: " + message);
            // The screen dump's first line is the current activity, so this checks that the app
            // stayed on registration.
            Assert.Equal("RegisterActivity", Phone.Screen().Split('\n')[0]);
        }

        [Fact]
        public void SplashStaysWhenTheClientIsTooOld()
        {
            // Reset's 1.2 lets the app through and 1.3 stops it, so the client's version lies
            // between the two.
            Phone.Set("MinClientVersion", "1.3");
            Phone.Start();
            Phone.WaitFor("toast: A new version of the app is required, please update it.");
            // One second more gives the splash time to move on if it would.
            Phone.Do("wait 1");
            Assert.Equal("SplashActivity", Phone.Screen().Split('\n')[0]);
        }

        [Fact]
        public void SplashOpensRegistrationWhenTheSavedLoginIsRefused()
        {
            var dataDir = Directory.CreateTempSubdirectory().FullName;
            // The saved credentials belong to an alias that was never registered, so the server's
            // Find throws UserNotFound at login.
            File.WriteAllText(Path.Combine(dataDir, "shared_prefs.json"), "{\"GMR_USER_ALIAS\":\"" + Phone.NewAlias() + "\",\"GMR_USER_PASSWORD\":\"secret1\"}");
            Phone.Start(dataDir);
            Phone.WaitFor("activity: RegisterActivity");
        }

        [Fact]
        public async Task ClaimRefusedWithin15MinutesShowsAnErrorAndGivesTheButtonBack()
        {
            Phone.Register();
            await ApiManager.Instance.ClaimTicket();
            // The second claim comes well within 15 minutes, and the server's check (now minus
            // LastClaim under 15 minutes) refuses it. The device's tap below gets the same
            // refusal.
            var refusal = await Assert.ThrowsAsync<CodifiedException>(() => ApiManager.Instance.ClaimTicket());
            Assert.Equal(ErrorCode.TicketAlreadyClaimed, refusal.Code);

            Phone.Do("tap claimButton");
            Phone.WaitFor("toast: Something went wrong, please try again later.");
            Phone.WaitFor("claimButton: Claim a ticket\n", onScreen: true);
        }

        [Fact]
        public void UnfilledAdShowsAMessageAndGivesTheButtonBack()
        {
            // With Fill false, the ad stub reports no ad. Reset sets it back to true for the next
            // test.
            AdColony.Fill = false;
            Phone.Register();
            Phone.Do("tap claimButton");
            Phone.WaitFor("toast: No ad is available, try again later.");
            Phone.WaitFor("busyIndicator: [hidden]", onScreen: true);
            Assert.Contains("claimButton: Claim a ticket\n", Phone.Screen());
            Assert.DoesNotContain("ad: shown", Phone.Output);
        }

        [Fact]
        public async Task ApiManagerMapsUnauthorizedAndOtherBodies()
        {
            // Activator with nonPublic true builds a second ApiManager through its non-public
            // constructor. It holds no token, so the server answers 401, which maps to
            // UserNotLogued.
            var withoutToken = (ApiManager)Activator.CreateInstance(typeof(ApiManager), true);
            var unauthorized = await Assert.ThrowsAsync<CodifiedException>(() => withoutToken.RetrieveUserInformations());
            Assert.Equal(ErrorCode.UserNotLogued, unauthorized.Code);

            // A missing file makes File.ReadAllText throw an exception that is not a
            // CodifiedException. Handle doesn't catch it, so the request fails without the 400
            // body and maps to UnknowError.
            Phone.Set("TipsFile", Phone.Tips + ".missing");
            var serverError = await Assert.ThrowsAsync<CodifiedException>(() => ApiManager.Instance.RetrieveTips("en"));
            Assert.Equal(ErrorCode.UnknowError, serverError.Code);
        }

        [Fact]
        public void ErrorHelperFallsBackToTheDefaultMessage()
        {
            Phone.Start();
            Phone.WaitFor("activity: RegisterActivity");
            Assert.Equal("A technical error occurred, trying again.", ErrorHelper.GetErrorFromCode(ErrorCode.TechnicalError));
            Assert.Equal("Something went wrong, please try again later.", ErrorHelper.GetErrorFromCode(ErrorCode.LoginFailed));
        }

        [Fact]
        public void TipHelperGivesTheTipsInOrderAndWraps()
        {
            TipHelper.RegisterTips(new List<TipDto> { new TipDto { Order = 3 }, new TipDto { Order = 1 }, new TipDto { Order = 2 } });
            var orders = Enumerable.Range(0, 4).Select(_ => TipHelper.GetNextTip().Order).ToList();
            // Each order must follow the one before in the cycle 1, 2, 3, 1. For example, 3 % 3 +
            // 1 = 1, so four calls from any start must wrap once.
            for (var i = 1; i < orders.Count; i++) Assert.Equal(orders[i - 1] % 3 + 1, orders[i]);
        }

        [Theory]
        [InlineData("300", "timeLeftTextView: 5 hours left")]
        [InlineData("60", "timeLeftTextView: Only a few minutes left")]
        public void TimeLeftFollowsTheRaffleEnd(string minutes, string timeLeft)
        {
            Phone.NewRaffle(minutes);
            Phone.Register();
            Assert.Contains(timeLeft, Phone.Screen());
        }

        [Fact]
        public void StoppedRaffleDisablesTheClaimButton()
        {
            // At 0 minutes, each request's UpdateRaffle opens a raffle that has already ended, so
            // IsActive is false and claims would throw NoActiveRaffle.
            Phone.NewRaffle("0");
            Phone.Register();
            var screen = Phone.Screen();
            Assert.Contains("timeLeftTextView: Raffle stopped", screen);
            Assert.Contains("claimButton: Raffle stopped [disabled]", screen);
        }

        [Fact]
        public async Task ChancesAreOneInNBelowOnePercent()
        {
            Phone.NewRaffle("10080");
            // 100 other users each register, log in and claim one ticket through the API. The
            // device user's claim then makes 101 tickets, a chance of 1 in 101, which is below one
            // percent.
            for (var i = 0; i < 100; i++)
            {
                var alias = Phone.NewAlias();
                await ApiManager.Instance.Register(alias, "secret1", null);
                await ApiManager.Instance.Login(alias, "secret1");
                await ApiManager.Instance.ClaimTicket();
            }
            Phone.Register();
            Phone.Do("tap claimButton");
            Phone.WaitFor("chancesTopTextView: 1 chance in", onScreen: true);
            Assert.Contains("chancesMiddleTextView: 101\n", Phone.Screen());
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using DorroVel.GMR;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorroVel.GMR.Tests
{
    /// <summary>The app on the stand-in device, as the launcher starts it, against the server
    /// replacement on 127.0.0.1; each start gets a fresh data folder unless one is given.</summary>
    static class Phone
    {
        internal static readonly WebApplication Server;
        internal static readonly string Tips = Path.Combine(Directory.CreateTempSubdirectory().FullName, "tips.json");
        internal static string DataDir;
        static StringWriter output = new StringWriter();

        static Phone()
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "tips.json"), Tips);
            Server = RaffleServer.RaffleApi.Create(new[] { "--Urls=http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            Server.StartAsync().Wait();
            Environment.SetEnvironmentVariable("GMR_API_URL", Server.Urls.First() + "/api/");
        }

        internal static void Start(string dataDir = null)
        {
            DataDir = dataDir ?? Directory.CreateTempSubdirectory().FullName;
            output = new StringWriter();
            Device.Out = TextWriter.Synchronized(output);
            Device.Start(typeof(SplashActivity).Assembly, DataDir);
        }

        internal static string Output
        {
            get { lock (Device.Out) return output.ToString(); }
        }

        internal static void Do(params string[] commands)
        {
            foreach (var command in commands) Device.Execute(command);
        }

        internal static string Screen()
        {
            var before = Output.Length;
            Do("screen");
            return Output.Substring(before);
        }

        /// <summary>Waits up to 15 s for the device's output (or its screen) to show the text.</summary>
        internal static void WaitFor(string text, bool onScreen = false)
        {
            for (var i = 0; i < 150 && !(onScreen ? Screen() : Output).Contains(text); i++) Thread.Sleep(100);
            Assert.Contains(text, onScreen ? Screen() : Output);
        }

        internal static string NewAlias() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10);

        /// <summary>Registers a new user on a fresh device and waits for the main screen.</summary>
        internal static string Register(string referral = "")
        {
            var alias = NewAlias();
            Start();
            WaitFor("activity: RegisterActivity");
            Do("type aliasInput " + alias, "type pswdInput secret1", "type pswdConfirmInput secret1", "type refInput " + referral, "tap registerButton");
            WaitFor("busyIndicator: [hidden]", onScreen: true);
            return alias;
        }

        internal static void Set(string setting, string value) => Server.Configuration[setting] = value;

        /// <summary>The server's settings as each test starts.</summary>
        internal static void Reset()
        {
            Set("Maintenance", "false");
            Set("MinClientVersion", "1.2");
            Set("LandingMessage", "Welcome");
            Set("RaffleMinutes", "10080");
            Set("TipsFile", Tips);
            Com.Adcolony.Sdk.AdColony.Fill = true;
        }

        /// <summary>Ends the current raffle and opens one of the given length.</summary>
        internal static void NewRaffle(string minutes)
        {
            Set("RaffleMinutes", "0");
            Api.ApiManager.Instance.RetrieveServerState().Wait();
            Set("RaffleMinutes", minutes);
        }
    }
}

// Plays Android's launcher: starts the app's MainLauncher activity on the stand-in device, whose
// data folder is the first argument, then passes it the commands read from standard input.
Android.App.Device.Start(typeof(DorroVel.GMR.SplashActivity).Assembly, args.Length > 0 ? args[0] : "device-data");
Android.App.Device.Run(System.Console.In);

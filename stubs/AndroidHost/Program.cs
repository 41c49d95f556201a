// Example host: does the Android system's part of starting the app, and no more. It runs the UI
// thread's loop, starts the launcher activity (the one whose [Activity] says MainLauncher = true;
// another activity named on the command line, as `am start -n` does), which gets the stand-in's
// phone-sized window (1080x1920), and pauses, stops and destroys the running activities when its
// input closes or it gets Ctrl-C. What the app logs goes to standard error.
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidHost;

static class Program
{
    static int Main(string[] args)
    {
        List<Type> activities = InstalledActivities();
        string name = args.Length > 0 ? args[0].Substring(args[0].IndexOf('/') + 1).TrimStart('.') : null;
        Type launch = name == null
            ? activities.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>().MainLauncher)
            : activities.FirstOrDefault(t => t.FullName == name || t.Name == name);
        if (launch == null)
        {
            Console.Error.WriteLine($"No activity '{name}'. Activities: " + string.Join(", ", activities.Select(t => t.FullName)));
            return 1;
        }

        // The app's private data folder, so settings and saved state outlive a run.
        Application.DataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BlindsAreUp.AndroidHost");
        Application.HostPackageName = launch.Namespace;
        // The installed app's packaged assets.
        Application.AssetsDirectory = Path.Combine(AppContext.BaseDirectory, "Assets");

        Looper.PrepareMainLooper();
        var ui = new Handler(Looper.MainLooper);
        ui.Post(() => Application.Context.StartActivity(new Intent(Application.Context, launch)));
        Console.Error.WriteLine($"Started {launch.FullName}. Close the input (Ctrl-D) or press Ctrl-C to stop.");

        // As the system logs each activity it displays.
        var displayed = new HashSet<Activity>();
        void ReportDisplayed()
        {
            foreach (Activity activity in Activity.Running.Where(displayed.Add))
                Console.Error.WriteLine($"I/ActivityManager: Displayed {activity.GetType().FullName} ({activity.Resources.DisplayMetrics.WidthPixels}x{activity.Resources.DisplayMetrics.HeightPixels})");
            ui.PostDelayed(ReportDisplayed, 100);
        }
        ui.PostDelayed(ReportDisplayed, 100);

        int closing = 0;
        void Close()
        {
            if (Interlocked.Exchange(ref closing, 1) == 0)
                ui.Post(() =>
                {
                    foreach (Activity activity in Activity.Running.Reverse().ToList())
                        activity.PerformDestroy();
                    Looper.MainLooper.Quit();
                });
        }
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; Close(); };
        new Thread(() => { while (Console.In.Read() >= 0) { } Close(); }) { IsBackground = true }.Start();

        Looper.Loop();
        return 0;
    }

    /// <summary>
    /// The activities of the installed apps (the assemblies beside the host).
    /// </summary>
    static List<Type> InstalledActivities()
    {
        var found = new List<Type>();
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
        {
            Type[] types;
            try { types = Assembly.LoadFrom(file).GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            catch (BadImageFormatException) { continue; }
            found.AddRange(types.Where(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() != null));
        }
        return found;
    }
}

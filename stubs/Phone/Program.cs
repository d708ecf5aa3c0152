// Stand-in for the Android phone: Android's main thread (a looper with a SynchronizationContext), the launcher that starts the app's MainLauncher activity, and the person typing commands.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms.Platform.Android;

string server = null, data = Path.Combine(Path.GetTempPath(), "RenteRoPhone");
int api = 30;
for (int i = 0; i + 1 < args.Length; i += 2)
    switch (args[i])
    {
        case "--server": server = args[i + 1]; break;
        case "--data": data = Path.GetFullPath(args[i + 1]); break;
        case "--api": api = int.Parse(args[i + 1]); break;
    }

// The app's files folder is where Environment.SpecialFolder.Personal points on Android; here .NET takes it from the XDG documents folder.
Directory.CreateDirectory(data);
var xdg = Path.Combine(Path.GetTempPath(), "RenteRoPhone-xdg-" + data.Aggregate(17u, (h, c) => h * 31 + c));
Directory.CreateDirectory(xdg);
File.WriteAllText(Path.Combine(xdg, "user-dirs.dirs"), $"XDG_DOCUMENTS_DIR=\"{data}\"\n");
Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
Android.OS.Build.VERSION.SdkInt = (Android.OS.BuildVersionCodes)api;
if (server != null)
{
    var uri = new Uri(server);
    RenteRo.API.Default.Host = uri.Authority;
    RenteRo.API.Default.SSL = uri.Scheme == "https";
}

var main = new MainThread();
new Thread(main.Run) { IsBackground = true, Name = "main" }.Start();

var head = Assembly.Load("RenteRo.Droid");
var launcher = head.GetTypes().First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
main.Invoke(() =>
{
    var activity = Activator.CreateInstance(launcher);
    void Call(string name, params object[] a) => launcher.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(activity, a);
    Call("OnCreate", new Android.OS.Bundle());
    Call("OnStart");
    Call("OnResume");
    return 0;
});
Settle(false); // the first screen is read while the start page animates
Console.Write(main.Invoke(TextScreen.Render));

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    Console.WriteLine("> " + line);
    var note = main.Invoke(() => TextScreen.Do(line));
    if (note != null) Console.WriteLine(note);
    if (line == "quit") break;
    if (line.StartsWith("wait "))
    {
        var words = line.Substring(5).Trim();
        var seconds = 10.0;
        var last = words.LastIndexOf(' ');
        if (last > 0 && double.TryParse(words.Substring(last + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s)) { seconds = s; words = words.Substring(0, last); }
        words = words.Trim('"');
        var until = DateTime.Now.AddSeconds(seconds);
        while (!main.Invoke(() => TextScreen.Shows(words)))
        {
            if (DateTime.Now > until) { Console.WriteLine("!! timeout waiting for: " + words); break; }
            Thread.Sleep(100);
        }
    }
    Settle();
    Console.Write(main.Invoke(TextScreen.Render));
}
return 0;

// Lets what the command set going on the main thread run before the screen is read; a person takes longer than the app's 500 ms tap guard between taps,
// and waits (at most 10 s) while the screen animates, then for what the animation held back, and while the page shows its busy sign.
void Settle(bool animations = true)
{
    Thread.Sleep(600);
    var until = DateTime.Now.AddSeconds(10);
    if (animations)
    {
        while (Xamarin.Forms.Forms.Animating && DateTime.Now < until) Thread.Sleep(100);
        var rest = Xamarin.Forms.Forms.AnimationEnd.AddMilliseconds(600) - DateTime.Now;
        if (rest > TimeSpan.Zero) Thread.Sleep(rest);
    }
    while (main.Invoke(TextScreen.Render).Contains("Busy: ...") && DateTime.Now < until) Thread.Sleep(200);
}

// Android's main thread: runs what is posted to it one by one; `await` and Device.BeginInvokeOnMainThread come back here.
class MainThread : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback work, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
    public override SynchronizationContext CreateCopy() => this;

    public void Run()
    {
        SetSynchronizationContext(this);
        foreach (var (work, state) in queue.GetConsumingEnumerable())
            try { work(state); }
            catch (Exception e) { Console.WriteLine("!! exception on the main thread: " + e); }
    }

    public T Invoke<T>(Func<T> f)
    {
        T result = default;
        Exception error = null;
        using var done = new ManualResetEventSlim();
        Post(_ => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
        done.Wait();
        if (error != null) Console.WriteLine("!! " + error);
        return result;
    }
}

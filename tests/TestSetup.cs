using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WebUtils;
using Xunit;

// The translator keeps its state in statics and the stand-in is reached through one proxy setting.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

static class TestSetup
{
    public static string Home;

    /// <summary>
    /// Keeps Lang.xml and the Mono certificate store of the tests out of the user's real folders.
    /// </summary>
    [ModuleInitializer]
    internal static void Run()
    {
        Home = Environment.GetEnvironmentVariable("TESTS_HOME");
        if (Home == null)
        {
            Home = Path.Combine(Path.GetTempPath(), "translator-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("TESTS_HOME", Home);
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Directory.Delete(Home, true);
        }
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
    }

    public static string Root
    {
        get
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }
}

/// <summary>
/// Runs stubs/standin.py and points http_proxy at it.
/// </summary>
sealed class StandIn : IDisposable
{
    private readonly Process process;
    public readonly int Port;
    public static readonly string Certificate = Path.Combine(TestSetup.Home, "standin.crt");

    public StandIn(string options = "")
    {
        ProcessStartInfo psi = new ProcessStartInfo("python3", string.Format("\"{0}\" --cert \"{1}\" {2}",
            Path.Combine(TestSetup.Root, "stubs", "standin.py"), Certificate, options));
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        process = Process.Start(psi);
        Port = int.Parse(process.StandardOutput.ReadLine().Substring("PORT ".Length));
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
        WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
    }

    public void Dispose()
    {
        process.Kill();
        process.Dispose();
    }
}

/// <summary>
/// Runs a job in a process of its own, where this assembly is the entry assembly (as a host
/// program's is): Tests.exe IsNewVersion, or Tests.exe Reset.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        // Clicks Yes in the reminder and OK in the version check's error, so that no box waits
        // for a click.
        bool shown = false;
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                foreach (Button button in form.Controls.OfType<Button>().Where(b => b.Text == "Yes" || b.Text == "OK").ToArray())
                {
                    shown = true;
                    button.PerformClick();
                }
        };
        timer.Start();
        if (args[0] == "Reset")
        {
            TranslatorBase.CreateProvider(null, TranslatorProvider.Google, "en", "fr").Reset();
            Console.WriteLine("{0} {1:yyyy-MM-dd}", shown, TranslatorBase._ckDate);
            return 0;
        }
        string url;
        float online;
        bool isNew = Utils.IsNewVersion(out url, out online);
        Console.WriteLine("{0} {1} {2}", isNew, url, online.ToString(System.Globalization.CultureInfo.InvariantCulture));
        return 0;
    }

    /// <summary>
    /// Runs Tests.exe, by default the one of this build, with the arguments and returns what it
    /// printed last.
    /// </summary>
    public static string Run(string arguments, string exe = null)
    {
        ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", exe ?? new Uri(typeof(Program).Assembly.CodeBase).LocalPath, arguments));
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        using (Process pc = Process.Start(psi))
        {
            string output = pc.StandardOutput.ReadToEnd();
            pc.WaitForExit();
            return output.Trim().Split('\n').Last();
        }
    }
}

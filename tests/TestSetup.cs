using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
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
/// program's is): Tests.exe IsNewVersion.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        string url;
        float online;
        bool isNew = WebUtils.Utils.IsNewVersion(out url, out online);
        Console.WriteLine("{0} {1} {2}", isNew, url, online.ToString(System.Globalization.CultureInfo.InvariantCulture));
        return 0;
    }

    /// <summary>
    /// Runs Tests.exe with the arguments and returns what it printed.
    /// </summary>
    public static string Run(string arguments)
    {
        ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", new Uri(typeof(Program).Assembly.CodeBase).LocalPath, arguments));
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        using (Process pc = Process.Start(psi))
        {
            string output = pc.StandardOutput.ReadToEnd();
            pc.WaitForExit();
            return output.Trim();
        }
    }
}

/*
 * Tests NativeInstaller two ways. Called directly with an empty install context, it must fail with
 * a fixed message. Run through Mono's installutil.exe on a copy of its assembly in a temporary
 * folder, it must succeed both for install and for uninstall.
 */
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using FreeTranslator;
using Xunit;

public class NativeInstallerTests
{
    [Fact]
    public void Install_WithoutAnAssemblyPath_Fails()
    {
        NativeInstaller installer = new NativeInstaller();
        installer.Context = new InstallContext();
        var ex = Assert.Throws<InstallException>(() => installer.Install(new Hashtable()));
        Assert.Equal("No assembly specified.", ex.Message);

        // A run that the installer started on its own assembly starts no further runs.
        installer.Context = new InstallContext(null, new[] { "UseMultiCultures" });
        installer.Install(new Hashtable());
    }

    [Theory]
    [InlineData("")]
    [InlineData("/u ")]
    public void InstallUtil_RunsTheInstallerAndItsThreeInstallUtilRuns(string uninstall)
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        File.Copy(typeof(NativeInstaller).Assembly.Location, Path.Combine(dir, "FreeTranslator.dll"));
        string installUtil = Path.Combine(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory(), "installutil.exe");
        // With "/u " the command becomes "installutil.exe" /u FreeTranslator.dll, and the trailing
        // space keeps the switch apart from the file name.
        ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}FreeTranslator.dll", installUtil, uninstall));
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        psi.RedirectStandardError = true;
        psi.WorkingDirectory = dir;
        using (Process pc = Process.Start(psi))
        {
            string output = pc.StandardOutput.ReadToEnd();
            string error = pc.StandardError.ReadToEnd();
            pc.WaitForExit();
            Assert.Equal(0, pc.ExitCode);
            Assert.Equal("", error);
            // Each mode must reach its own final step, which the output names.
            Assert.Contains(uninstall == "" ? "M: OnCommitted" : "M: OnAfterUninstall", output);
            // Splitting on the usage text gives one piece more than it has occurrences, so three
            // usage blocks mean three nested installutil runs.
            Assert.Equal(3, output.Split(new[] { "Usage is: installutil" }, System.StringSplitOptions.None).Length - 1);
        }
        Directory.Delete(dir, true);
    }
}

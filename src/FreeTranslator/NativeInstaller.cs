#region Using directives

using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;

#endregion
namespace FreeTranslator
{
    /// <summary>
    /// The class NativeInstaller is used for installation of the native subsystem.
    /// The class is launched through the file InstallUtil.exe which is a part of .NET Framework.
    /// Documentation on commands for InstallUtil.exe can be found here:
    /// http://msdn.microsoft.com/en-us/library/us7ezee4(VS.80).aspx
    /// </summary>
    [RunInstaller(true)]
    public class NativeInstaller : Installer
    {
        private IContainer components;

        public NativeInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Runs the framework's InstallUtil.exe three times in sequence, each waiting for the
        /// previous run to exit: first on the assembly, then with the Google argument, then with
        /// the Microsoft argument. The flag selects whether each run passes /u.
        /// </summary>
        void INSTALL(bool install)
        {
            // InstallUtil.exe supplies the "assemblypath" parameter with the full path of the
            // assembly being installed; Mono's InstallUtil hands no context, so this assembly's
            // own path serves there.
            if (Context == null)
            {
                Context = new InstallContext();
                Context.Parameters["assemblypath"] = Assembly.GetExecutingAssembly().Location;
            }
            // A run that this installer started on its own assembly carries /UseMultiCultures and
            // starts no further runs, so the runs do not nest without end.
            if (Context.Parameters.ContainsKey("UseMultiCultures"))
                return;
            string asmPath = Context.Parameters["assemblypath"];


            if (string.IsNullOrEmpty(asmPath))
            {
                throw new InstallException("No assembly specified.");
            }

            Process pc = null;
            try
            {
                // The tool is looked up in the directory of the runtime that is running this
                // installer, so it matches that framework version.
                string runtimePath = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                string installPath = Path.Combine(runtimePath, "installutil.exe");

                // If the tool is missing, nothing runs and no error is raised.
                if (File.Exists(installPath))
                {
                    ProcessStartInfo psi = null;
                    if (install)
                    {
                        // This run passes only the file name, so it is resolved against the
                        // working directory set below.
                        psi = new ProcessStartInfo(installPath, string.Format("/UseMultiCultures \"{0}\"", Path.GetFileName(asmPath)));
                    }
                    else
                    {
                        psi = new ProcessStartInfo(installPath, string.Format("/u /UseMultiCultures \"{0}\"", asmPath));
                    }
                    // The working directory is the folder of this assembly, which is needed for
                    // the bare name above to resolve.
                    psi.WorkingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    psi.WindowStyle = ProcessWindowStyle.Hidden;

                    // All three runs reuse one ProcessStartInfo. Only the arguments change between
                    // them, so the working directory and hidden window carry over.
                    pc = Process.Start(psi);

                    pc.WaitForExit();
                    pc.Dispose();
                    psi.Arguments = install ? "/dtg Google" : "/u /dtg Google";

                    pc = Process.Start(psi);

                    pc.WaitForExit();
                    pc.Dispose();
                    psi.Arguments = install ? "/dtg Microsoft" : "/u /dtg Microsoft";

                    pc = Process.Start(psi);

                    pc.WaitForExit();
                    pc.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Wrapping the error lets InstallUtil report it as an installer failure. The
                // original exception type and stack are lost.
                throw new InstallException(ex.Message);
            }
        }

        /// <summary>
        /// True when the "configfile" context parameter is present and not empty.
        /// </summary>
        bool CONFIG()
        {
            return !string.IsNullOrEmpty(Context.Parameters["configfile"]);
        }

        #region The rest of installer class members

        protected override void OnCommitting(IDictionary savedState)
        {
            base.OnCommitting(savedState);
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            INSTALL(false);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            INSTALL(false);
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
            INSTALL(true);
        }
        #endregion

    }
}

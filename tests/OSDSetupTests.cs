/*
 * Launches the setup assembly with command-line switches in a temporary folder and compares
 * msiexec.log there with the expected msiexec arguments. Prepare resets the folder, log and HKCU
 * key before each run. RunSetup then checks for exit code 0 within a minute and that the key is
 * gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;
namespace ObveRel
{
    public class OSDSetupTests
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "OSDSetupTests");
        private static readonly string Log = Path.Combine(Folder, "msiexec.log");

        private static string[] RunSetup(string args)
        {
            ProcessStartInfo _startInfo = new ProcessStartInfo(typeof(OSDSetup).Assembly.Location, args);
            _startInfo.UseShellExecute = false;
            _startInfo.WorkingDirectory = Folder;
            Process _setup = Process.Start(_startInfo);
            // WaitForExit returns false after 60 seconds, so a stuck setup fails the test instead
            // of hanging it.
            Assert.True(_setup.WaitForExit(60000));
            Assert.Equal(0, _setup.ExitCode);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\GALRALIO\OSD"));
            return File.ReadAllLines(Log);
        }
        private static void Prepare(bool writeKey)
        {
            Directory.CreateDirectory(Folder);
            // Clearing the old log keeps earlier runs out of the comparison; File.Delete does not
            // throw when the file is absent.
            File.Delete(Log);
            // The false argument avoids an exception when the key does not exist.
            Registry.CurrentUser.DeleteSubKey(@"Software\GALRALIO\OSD", false);
            if (writeKey)
            {
                Registry.CurrentUser.CreateSubKey(@"Software\GALRALIO\OSD").Close();
            }
        }

        [Theory]
        [InlineData("", "/i VCRedist.msi /quiet", "/i OnScreenDisplay.msi")] //the window
        [InlineData("/S", "/i VCRedist.msi /quiet", "/i OnScreenDisplay.msi /quiet")]
        [InlineData("/update", "/favms OnScreenDisplay.msi /norestart")]
        [InlineData("/UNINSTALL", "/uninstall OnScreenDisplay.msi /passive")]
        public void EachStartRemovesKeyAndRunsItsMsiexecCalls(string args, params string[] calls)
        {
            Prepare(true);
            Assert.Equal(calls, RunSetup(args));
        }

        [Fact]
        public void MissingKeyAndOutOfRangeTypeStillInstall()
        {
            Prepare(false);
            Assert.Equal(new[] { "/i VCRedist.msi /quiet", "/i OnScreenDisplay.msi /quiet" }, RunSetup("/S"));

            Prepare(false);
            // StartOSDSetup runs in-process, so the current directory takes the place of
            // RunSetup's WorkingDirectory.
            Environment.CurrentDirectory = Folder;
            using (OSDSetup _form = new OSDSetup())
            {
                _form.StartOSDSetup(0);
                _form.StartOSDSetup(5);
            }
            // Types 0 and 5 each yield only the plain interactive OnScreenDisplay.msi call, with
            // no VCRedist step.
            Assert.Equal(new[] { "/i OnScreenDisplay.msi", "/i OnScreenDisplay.msi" }, File.ReadAllLines(Log));
        }
    }
}

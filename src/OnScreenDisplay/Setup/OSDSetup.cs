/*
 * Runs the On Screen Display installation through msiexec, either without a window from a
 * command-line switch in Main or behind a small wait form. Each path first ends any process whose
 * main window title is HOTKEY in any letter case and deletes the current user's OSD registry key.
 * The interactive and silent paths then quietly install VCRedist.msi, and every path finishes by
 * running msiexec on OnScreenDisplay.msi in one of four modes chosen by StartOSDSetup's type. Each
 * msiexec call blocks until the installer exits, so the steps run strictly in order.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
namespace ObveRel
{
    public class OSDSetup : Form
    {
        private Label lblOutText;
        /// <summary>
        /// One-shot timer that lets the form show for one second before the blocking setup work
        /// starts on the UI thread.
        /// </summary>
        private System.Windows.Forms.Timer tmrStart;
        public OSDSetup()
        {
            this.ControlBox = false;
            this.Text = "On Screen Display Setup";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Size = new Size(300,100);

            lblOutText = new Label();
            lblOutText.Parent = this;
            // Centres the label vertically using its default height at creation.
            lblOutText.Location = new Point(0, (ClientSize.Height - lblOutText.Height) / 2);
            lblOutText.Size = new Size(ClientSize.Width,lblOutText.Height);
            lblOutText.Text = "Please Wait for preparing setup";
            tmrStart = new System.Windows.Forms.Timer();
            tmrStart.Interval = 1000;
            tmrStart.Tick += new EventHandler(tmrStart_Tick);
            tmrStart.Start();
        }

        void tmrStart_Tick(object sender, EventArgs e)
        {
            // Stopped first so the sequence runs only once; the form cannot respond while the
            // msiexec calls block.
            tmrStart.Stop();
            KillOSDProcess();
            RemoveRegistryKey();
            SetupVCRedist();
            // Hidden before the interactive installer starts, so only the installer's own window
            // is visible.
            this.Hide();
            StartOSDSetup(1);
            this.Close();
        }
        public void KillOSDProcess()
        {
            foreach (Process _process in Process.GetProcesses())
            {
                // Only the main window title is compared, upper-cased, so a process without a main
                // window does not match.
                if (_process.MainWindowTitle.ToUpper() == "HOTKEY")
                {
                    _process.Kill();
                    // Waits so each matched process has ended before the next step runs.
                    _process.WaitForExit();
                }
            }
        }
        public void RemoveRegistryKey()
        {
            // Passing false means a missing key is ignored instead of raising an exception.
            Registry.CurrentUser.DeleteSubKey(@"Software\GALRALIO\OSD", false);
        }
        public void SetupVCRedist()
        {
            ProcessStartInfo _startInfo = new ProcessStartInfo();
            _startInfo.FileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msiexec.exe");
            _startInfo.CreateNoWindow = true;
            _startInfo.RedirectStandardError = true;
            _startInfo.RedirectStandardInput = true;
            _startInfo.RedirectStandardOutput = true;
            _startInfo.UseShellExecute = false;
            _startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The relative MSI name is resolved against the working directory that this process
            // passes on to msiexec.
            _startInfo.Arguments = "/i VCRedist.msi /quiet";
            Process _msiexec = Process.Start(_startInfo);
            _msiexec.WaitForExit();
            Thread.Sleep(100);
        }
        public void StartOSDSetup(int type)
        {
            ProcessStartInfo _startInfo = new ProcessStartInfo();
            _startInfo.FileName = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msiexec.exe");
            _startInfo.CreateNoWindow = true;
            _startInfo.RedirectStandardError = true;
            _startInfo.RedirectStandardInput = true;
            _startInfo.RedirectStandardOutput = true;
            _startInfo.UseShellExecute = false;
            _startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Out-of-range values fall back to 1, so type 0 or 5 gives a plain interactive
            // install.
            if (type > 4 || type < 1)
            {
                type = 1;
            }
            if (type == 1)
            {
                _startInfo.Arguments = "/i OnScreenDisplay.msi";
            }
            else if (type == 2)
            {
                _startInfo.Arguments = "/i OnScreenDisplay.msi /quiet";
            }
            else if (type == 3)
            {
                // Uses msiexec's /f reinstall switch with the a, v, m and s flags instead of a
                // fresh install.
                _startInfo.Arguments = "/favms OnScreenDisplay.msi /norestart";
            }
            else if (type == 4)
            {
                _startInfo.Arguments = "/uninstall OnScreenDisplay.msi /passive";
            }
            Process _msiexec = Process.Start(_startInfo);
            _msiexec.WaitForExit();
            Thread.Sleep(100);
        }
        public static void Main(string[] args)
        {
            OSDSetup _form = new OSDSetup();
            if (args.Length > 0)
            {
                // Only the first argument is checked, ignoring case; any other value, or no
                // argument, falls through to the form, which installs interactively after its
                // timer fires.
                if (args[0].ToUpper() == "/S")
                {
                    _form.KillOSDProcess();
                    _form.RemoveRegistryKey();
                    _form.SetupVCRedist();
                    _form.StartOSDSetup(2); //for silent install
                    return;
                }
                else if (args[0].ToUpper() == "/UPDATE")
                {
                    _form.KillOSDProcess();
                    _form.RemoveRegistryKey();
                    //for updata no need to setup VC++ Redist
                    _form.StartOSDSetup(3); //for update
                    return;
                }
                else if (args[0].ToUpper() == "/UNINSTALL")
                {
                    _form.KillOSDProcess();
                    _form.RemoveRegistryKey();
                    _form.StartOSDSetup(4); //for uninstall
                    return;
                }
            }
            Application.Run(_form);
        }
    }
}

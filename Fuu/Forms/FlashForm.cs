/*
 * Lists the saved projects and flashes the selected one. On Flash, the project is loaded and
 * checked, then ProjectFlasher builds the library object on the UI thread, where device selection
 * dialogs may appear. Flash itself then runs on a background thread. Library callbacks and the
 * worker report through AppendLog, SetProgress and OnFlashDone, which re-post themselves to the UI
 * thread. IsFlashing, derived from flasher and flashThread, decides which controls are enabled and
 * whether the user may close the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Fuu.Classes;

using VeldaNix.Flashers.Fuu;
using VeldaNix.LibCs;
using VeldaNix.LibCs.Windows;

namespace Fuu.Forms
{
    /// <summary>
    /// The main window: the saved projects, the flash of the chosen one with its log and progress,
    /// and the wizard that creates a new project.
    /// </summary>
    public partial class FlashForm : Form
    {
        /// <summary>
        /// ShowSplash pumps messages for this long, about 75 passes of a 20 ms sleep.
        /// </summary>
        private const int SPLASH_DURATION_MS = 1500;

        /// <summary>
        /// Passed unchanged to Uac.RunElevated when the chosen library reports that it must run
        /// elevated.
        /// </summary>
        private readonly string[] args;
        /// <summary>
        /// Only its Name is used, to preselect that project in the list; null selects the first
        /// project.
        /// </summary>
        private readonly FlasherProject startProject;
        /// <summary>
        /// When true, every log line is also written to the console.
        /// </summary>
        private readonly bool isConsoleVisible;

        /// <summary>
        /// Set while a flash runs. The delegates handed to the library are kept here until the flash
        /// ends, since the native libraries only keep a function pointer to them.
        /// </summary>
        private FuuLib flasher;
        private FuuLib.CBInformation cbInformation;
        private FuuLib.CBVerbose cbVerbose;
        private FuuLib.CBProgress cbProgress;
        /// <summary>
        /// Set just before the worker starts and cleared in OnFlashDone after it has been joined.
        /// </summary>
        private Thread flashThread;

        /// <summary>
        /// These signatures match the methods they wrap, so BeginInvoke can re-post the calls to
        /// the UI thread.
        /// </summary>
        private delegate void AppendLogCallback(string line);
        private delegate void SetProgressCallback(string percent);
        private delegate void FlashDoneCallback(bool success, bool notRequired);

        public FlashForm(string[] args, bool showSplash, FlasherProject project, bool isConsoleVisible)
        {
            this.args = args;
            this.startProject = project;
            this.isConsoleVisible = isConsoleVisible;

            InitializeComponent();
            this.Text = AppInfo.Name;

            if (showSplash)
            {
                ShowSplash();
            }
        }

        /// <summary>
        /// Shows the splash window for a moment, before the main window is shown.
        /// </summary>
        private void ShowSplash()
        {
            // Called from the constructor, before the main window runs its message loop, so
            // DoEvents is what lets the splash paint.
            using (SplashForm splash = new SplashForm())
            {
                splash.Show();
                splash.Refresh();

                Stopwatch watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < SPLASH_DURATION_MS)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                splash.Close();
            }
        }

        private void FlashForm_Load(object sender, EventArgs e)
        {
            RefreshProjects((startProject != null) ? startProject.Name : null);
            UpdateButtons();
        }

        /// <summary>
        /// Reloads the list of the saved projects and selects the given one, or the first.
        /// </summary>
        private void RefreshProjects(string selectName)
        {
            List<string> names = FlasherProject.List();

            lstProjects.BeginUpdate();
            lstProjects.Items.Clear();
            foreach (string name in names)
            {
                lstProjects.Items.Add(name);
            }
            lstProjects.EndUpdate();

            int index = -1;
            if (selectName != null)
            {
                // The match ignores case, so "MyProj" selects "myproj". A name not found gives -1,
                // which then falls back to the first entry.
                index = names.FindIndex(n => n.Equals(selectName, StringComparison.OrdinalIgnoreCase));
            }
            if ((index < 0) && (names.Count > 0))
            {
                index = 0;
            }
            // An empty list leaves -1 here, so there is no selection and Flash stays disabled.
            lstProjects.SelectedIndex = index;

            if (names.Count == 0)
            {
                SetStatus("No project yet: use \"New project...\" to create one.");
            }
        }

        private bool IsFlashing
        {
            // Becomes true once flasher is assigned in btnFlash_Click and stays true until
            // OnFlashDone clears both fields.
            get { return flasher != null || flashThread != null; }
        }

        private void UpdateButtons()
        {
            bool busy = IsFlashing;
            btnFlash.Enabled = !busy && (lstProjects.SelectedItem != null);
            btnNewProject.Enabled = !busy;
            lstProjects.Enabled = !busy;
            // Cancel is offered only once a library object exists, because Cancel calls
            // flasher.Cancel.
            btnCancel.Enabled = busy && (flasher != null);
        }

        private void lstProjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        #region Log, progress and status

        /// <summary>
        /// Appends a line to the log; called by ProjectFlasher, possibly from any thread.
        /// </summary>
        public void Verbose(string s)
        {
            AppendLog(s);
        }

        private void AppendLog(string line)
        {
            // Library callbacks arrive on the worker thread. The line is queued to the UI thread
            // and the caller does not wait for it.
            if (this.InvokeRequired)
            {
                PostToWindow(new AppendLogCallback(AppendLog), line);
                return;
            }

            if (line == null)
            {
                line = "";
            }
            // Trailing line breaks are removed so that each call adds exactly one line. For
            // example, "abc\r\n" becomes "abc" followed by Environment.NewLine.
            line = line.TrimEnd('\r', '\n');

            txtLog.AppendText(line + Environment.NewLine);
            if (isConsoleVisible)
            {
                Console.WriteLine(line);
            }
        }

        private void SetProgress(string percent)
        {
            if (this.InvokeRequired)
            {
                PostToWindow(new SetProgressCallback(SetProgress), percent);
                return;
            }

            int value;
            // "42%" is trimmed to "42" and parsed as 42. Null or unparsable text leaves the bar
            // unchanged.
            if ((percent == null) || !int.TryParse(percent.Trim().TrimEnd('%'), out value))
            {
                return;
            }
            // The value is clamped because ProgressBar.Value rejects values outside its range. For
            // example, 150 becomes Maximum and -5 becomes Minimum.
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
        }

        /// <summary>
        /// Runs the call on the UI thread; dropped once the window is gone (the application is
        /// exiting).
        /// </summary>
        private void PostToWindow(Delegate method, params object[] parameters)
        {
            try
            {
                // BeginInvoke throws InvalidOperationException when the window handle does not
                // exist, for example after the window is destroyed.
                this.BeginInvoke(method, parameters);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void SetStatus(string text)
        {
            lblStatus.Text = text;
        }

        /// <summary>
        /// A message for both the status line and the log.
        /// </summary>
        private void Report(string text)
        {
            SetStatus(text);
            AppendLog(text);
        }

        #endregion

        #region Flash

        private void btnFlash_Click(object sender, EventArgs e)
        {
            if (IsFlashing || (lstProjects.SelectedItem == null))
            {
                return;
            }

            string name = lstProjects.SelectedItem.ToString();
            progressBar.Value = 0;
            AppendLog("Loading project " + name);

            FlasherProject project = FlasherProject.Load(name);
            if (project == null)
            {
                Report("The project " + name + " is not available.");
                return;
            }

            if (!project.Valid())
            {
                Report("The project " + name + " is not valid: please correct its parameters.");
                return;
            }

            // The firmware is checked before any device is prepared, so a missing file never
            // switches a product into flash mode.
            if (!File.Exists(project.Firmware))
            {
                Report("The firmware file " + project.Firmware + " does not exist.");
                return;
            }

            // The device preparation may show dialogs, so it runs here on the UI thread; the
            // buttons stay off meanwhile.
            btnFlash.Enabled = false;
            // IsFlashing is still false during preparation, so UpdateButtons would re-enable these
            // controls. They are turned off directly instead.
            btnNewProject.Enabled = false;
            lstProjects.Enabled = false;
            SetStatus("Preparing the product...");
            Cursor = Cursors.WaitCursor;

            FuuLib lib = null;
            try
            {
                // With this mode, a single device is used without a prompt and several devices
                // open a selection dialog. For atmel_dfu, the UI thread may also wait up to 10 s
                // for the DFU device.
                lib = new ProjectFlasher(this).CreateFlasher(project, ProjectFlasher.FlasherSelectDeviceMode.InteractivePromptIfNotSingle);
            }
            catch (Exception ex)
            {
                Logger.Error("Error while preparing the flash: " + ex.ToString());
                AppendLog("Error: " + ex.Message);
                lib = null;
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            if (lib == null)
            {
                Report("Unable to flash the product.");
                UpdateButtons();
                return;
            }

            // A false result from Uac.RunElevated ends here and the controls are re-enabled. A
            // true result lets the flash continue in this process.
            if (lib.MustRunElevated())
            {
                AppendLog("Elevation required...");
                if (!Uac.RunElevated(args, true, true))
                {
                    Report("This flash requires administrative privileges");
                    UpdateButtons();
                    return;
                }
            }

            // Assigned only after every check has passed, which makes IsFlashing true from here
            // on.
            flasher = lib;
            // Info and verbose messages both go to the log. The fields keep the delegates
            // referenced for the whole flash.
            cbInformation = new FuuLib.CBInformation(AppendLog);
            cbVerbose = new FuuLib.CBVerbose(AppendLog);
            cbProgress = new FuuLib.CBProgress(SetProgress);
            lib.SetCallbacks(cbInformation, cbVerbose, cbProgress);

            SetStatus("Flashing " + name + "...");
            AppendLog("Flashing " + name + "...");

            // A background thread does not hold the process open on exit. The library object is
            // handed over as the thread's state.
            flashThread = new Thread(FlashThread);
            flashThread.IsBackground = true;
            flashThread.Start(lib);
            UpdateButtons();
        }

        private void FlashThread(object state)
        {
            FuuLib lib = (FuuLib)state;
            bool success;
            bool notRequired = false;

            try
            {
                success = lib.Flash();
                // Queried only after Flash returns normally. If Flash throws, notRequired stays
                // false.
                notRequired = lib.FlashWasNotRequired();
            }
            catch (Exception ex)
            {
                Logger.Error("Error while flashing: " + ex.ToString());
                AppendLog("Error: " + ex.Message);
                success = false;
            }

            // If the window is already gone, this call is dropped and the flash state is never
            // cleared.
            PostToWindow(new FlashDoneCallback(OnFlashDone), success, notRequired);
        }

        private void OnFlashDone(bool success, bool notRequired)
        {
            if (flashThread != null)
            {
                // The worker has already posted this call as its last step, so Join waits only for
                // it to return.
                flashThread.Join();
            }
            flashThread = null;
            flasher = null;
            cbInformation = null;
            cbVerbose = null;
            cbProgress = null;

            // A successful flash that reports it was not required keeps the progress bar as it is.
            // Only a real flash sets the bar to full.
            if (success && notRequired)
            {
                Report("Nothing to do: the product is already up to date.");
            }
            else if (success)
            {
                progressBar.Value = progressBar.Maximum;
                Report("The product has been successfully flashed.");
            }
            else
            {
                Report("Failed to flash the product.");
            }

            UpdateButtons();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // A local copy is taken because OnFlashDone may clear the field.
            FuuLib lib = flasher;
            if (lib == null)
            {
                return;
            }

            AppendLog("Cancelling...");
            SetStatus("Cancelling...");
            // flasher stays set until OnFlashDone, so the controls stay locked while the library
            // stops.
            btnCancel.Enabled = false;
            lib.Cancel();
        }

        /// <summary>
        /// The window stays open while a flash runs: stopping it halfway could leave the product
        /// without a firmware.
        /// </summary>
        private void FlashForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user-initiated closing is blocked. Other close reasons go through even during a
            // flash.
            if (IsFlashing && (e.CloseReason == CloseReason.UserClosing))
            {
                e.Cancel = true;
                SetStatus("A flash is running: cancel it or wait for its end before closing.");
            }
        }

        #endregion

        private void btnNewProject_Click(object sender, EventArgs e)
        {
            using (ProjectWizardForm wizard = new ProjectWizardForm())
            {
                // On OK, the list is reloaded with the new project selected. A cancelled wizard
                // changes nothing.
                if (wizard.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshProjects(wizard.ProjectName);
                    Report("The project " + wizard.ProjectName + " has been created.");
                    UpdateButtons();
                }
            }
        }
    }
}

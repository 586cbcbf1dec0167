/*
 * Wizard page that fetches the online firmware list for a product and lets the user choose a
 * version and a folder to save it in. Run starts the request, and OnFirmwaresListReceived brings
 * the result onto the UI thread. It then hides the wait picture, picks a default folder through
 * SetFirmwareOutputFolder and WhereToSaveFirmwares, and fills the version combo. The radio button
 * and Browse handlers keep method and outputPath in step and toggle the wizard's Next button
 * through callbacks. SetNextButtonCallbacks and SetProduct must be called before the form loads or
 * Run is called, since the callbacks and currentProduct are used without null checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Fuu.Classes;

using VeldaNix.LibCs;
using VeldaNix.LibCs.Windows;

namespace Fuu.Forms
{
    public partial class WizardSelectFirmwareForm : Form
    {
        /// <summary>
        /// Codes stored in method. A value of 0 means nothing has been chosen yet, and
        /// SetFirmwareOutputFolder shows any code other than 1 or 2 as the elsewhere choice.
        /// </summary>
        private const int METHOD_PROGRAMFOLDER = 1;
        private const int METHOD_USERFOLDER = 2;
        private const int METHOD_ELSEWHERE = 3;

        /// <summary>
        /// Subfolder name that FuuUtils combines with the program and user locations to build the
        /// two candidate paths.
        /// </summary>
        private const string FIRMWARE_FOLDER = "firmwares";

        private Product currentProduct = new Product();
        private List<OnlineFirmware> firmwares = new List<OnlineFirmware>();

        /// <summary>
        /// Results read by the wizard once the page is done; they stay empty until a folder or
        /// version is chosen.
        /// </summary>
        public string outputPath = "";
        public string firmwareVersion = "";
        public string firmwareDownloadUrl = "";

        public int method = 0;
        /// <summary>
        /// Nonzero only when Load found a saved user-defined folder; it then overrides the
        /// automatic folder choice in WhereToSaveFirmwares.
        /// </summary>
        private int initialMethod = 0;
        ProjectWizardForm.EnableNexButtonCallback enableNextCallback;
        ProjectWizardForm.DisableNexButtonCallback disableNextCallback;

        string programFolder = "";
        string userFolder = "";

        /// <summary>
        /// Both callbacks are invoked directly by Load and the handlers, so they must be set before
        /// the form is shown.
        /// </summary>
        public void SetNextButtonCallbacks(ProjectWizardForm.EnableNexButtonCallback enableNextButtonCallback, ProjectWizardForm.DisableNexButtonCallback disableNextButtonCallback)
        {
            this.enableNextCallback = enableNextButtonCallback;
            this.disableNextCallback = disableNextButtonCallback;
        }

        public WizardSelectFirmwareForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the choice panel behind the wait picture until the firmware list arrives, then
        /// fills both folder paths.
        /// </summary>
        private void SelectFirmwareForm_Load(object sender, EventArgs e)
        {
            lblWhere.Text = "";
            panel1.Visible = false;
            this.pctWait.Location = new Point(0, 0);
            this.pctWait.Enabled = true;
            this.pctWait.Visible = true;

            programFolder = FuuUtils.GetProgramFolder(FIRMWARE_FOLDER);

            userFolder = FuuUtils.GetUserFolder(FIRMWARE_FOLDER);

            lblProgramFolder.Text = programFolder;
            toolTip1.SetToolTip(lblProgramFolder, programFolder);
            lblUserFolder.Text = userFolder;
            toolTip1.SetToolTip(lblUserFolder, userFolder);
            // A non-blank saved folder preselects the elsewhere choice and enables Next right
            // away.
            string settingValue = AppConfig.ReadSettingString("userDefinedFolder", "");
            if (!settingValue.Trim().Equals(""))
            {
                // Chained assignment: the saved folder becomes both the output path and the shown
                // text.
                outputPath = lblWhere.Text = settingValue;
                toolTip1.SetToolTip(lblWhere, settingValue);

                initialMethod = METHOD_ELSEWHERE;
                enableNextCallback();
            }
            SetClickableLabels();
        }

        /// <summary>
        /// Each Open button is enabled only for a non-blank path naming an existing directory; this
        /// runs after Load and after a successful Browse.
        /// </summary>
        private void SetClickableLabels()
        {
            btnUserFolderOpen.Enabled = !lblUserFolder.Text.Trim().Equals("") && Directory.Exists(lblUserFolder.Text);
            btnProgramFolderOpen.Enabled = !lblProgramFolder.Text.Trim().Equals("") && Directory.Exists(lblProgramFolder.Text);
            btnWhereOpen.Enabled = !lblWhere.Text.Trim().Equals("") && Directory.Exists(lblWhere.Text);
        }

        // Set wanted product and firmware
        public void SetProduct(Product product)
        {
            currentProduct = product;
        }

        /// <summary>
        /// Picks the default folder in this order: a saved folder (kept as Load set it), then the
        /// program folder, then the user folder. A folder is accepted if it exists and is writable,
        /// or if it is absent but can be created and written. If neither folder passes, method
        /// becomes elsewhere and Next is disabled. For example, when not running from an
        /// installation folder and the user folder is missing but creatable, method becomes 2 and
        /// outputPath becomes userFolder.
        /// </summary>
        private void WhereToSaveFirmwares()
        {
            if (initialMethod > 0)
            {
                method = initialMethod;
                return;
            }
            bool noFolderPicked = true;
            // The program folder is considered only when AppUtils reports the program is running
            // from an installation folder matching one of these names.
            if (AppUtils.isRunningFromInstallationFolder("SU13168") || AppUtils.isRunningFromInstallationFolder("_output"))
            {
                if (!Directory.Exists(programFolder))
                {
                    if (FuuUtils.CanCreateDirectory(programFolder) && FuuUtils.CanWriteInDirectory(programFolder))
                    {
                        this.outputPath = programFolder;
                        this.method = METHOD_PROGRAMFOLDER;
                        noFolderPicked = false;
                        enableNextCallback();
                    }
                }
                else if (FuuUtils.CanWriteInDirectory(programFolder))
                {
                    this.method = METHOD_PROGRAMFOLDER;
                    noFolderPicked = false;
                    this.outputPath = programFolder;
                    enableNextCallback();
                }
            }
            if (noFolderPicked)
            {
                if (!Directory.Exists(userFolder))
                {
                    if (FuuUtils.CanCreateDirectory(userFolder) && FuuUtils.CanWriteInDirectory(userFolder))
                    {
                        this.outputPath = userFolder;
                        this.method = METHOD_USERFOLDER;
                        noFolderPicked = false;
                        enableNextCallback();
                    }
                }
                else if (FuuUtils.CanWriteInDirectory(userFolder))
                {
                    this.method = METHOD_USERFOLDER;
                    noFolderPicked = false;
                    this.outputPath = userFolder;
                    enableNextCallback();
                }
            }
            if (noFolderPicked)
            {
                this.method = METHOD_ELSEWHERE;
                disableNextCallback();
            }
        }

        /// <summary>
        /// Re-posts itself to the UI thread when needed. Setting Checked here does not raise the
        /// radio buttons' Click handlers, so outputPath stays as WhereToSaveFirmwares left it.
        /// </summary>
        private void SetFirmwareOutputFolder()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SetFirmwareOutputFolderCallback(SetFirmwareOutputFolder));
                return;
            }
            panel1.Visible = true;

            WhereToSaveFirmwares();
            switch (method)
            {
                case METHOD_PROGRAMFOLDER:
                    rbProgramFolder.Checked = true;
                    break;
                case METHOD_USERFOLDER:
                    rbUserFolder.Checked = true;
                    break;
                default:
                    rbElseWhere.Checked = true;
                    break;
            }
        }

        delegate void SetFirmwareOutputFolderCallback();


        /// <summary>
        /// Callback from FirmwaresRequester, which may arrive off the UI thread, so it re-posts
        /// itself with BeginInvoke.
        /// </summary>
        private void OnFirmwaresListReceived(List<OnlineFirmware> onlineFirmwares)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new OnFirmwaresListReceivedInvoker(OnFirmwaresListReceived), new object[] { onlineFirmwares });
                return;
            }
            Cursor = Cursors.Default;
            pctWait.Enabled = false;
            pctWait.Visible = false;
            // On a null or empty list the panel stays hidden and Next stays disabled.
            if (onlineFirmwares == null || onlineFirmwares.Count == 0)
            {
                FuuUtils.ShowError("Error, no firmwares were found!", "Error", MessageBoxIcon.Hand);
                disableNextCallback();
                return;
            }

            SetFirmwareOutputFolder();
            this.firmwares = onlineFirmwares;

            cbFirmwareVersion.Items.Clear();
            foreach (OnlineFirmware onlineFirmware in firmwares)
            {
                cbFirmwareVersion.Items.Add(onlineFirmware.version);
            }

            // Selecting the first entry fills firmwareVersion and firmwareDownloadUrl even if the
            // user never touches the combo. Setting SelectedIndex also raises
            // SelectedIndexChanged, so the lookup runs twice.
            if (cbFirmwareVersion.Items.Count > 0)
            {
                cbFirmwareVersion.SelectedIndex = 0;
                SetSelectedFirmwareInformation();
            }
        }

        delegate void OnFirmwaresListReceivedInvoker(List<OnlineFirmware> onlineFirmwares);

        /// <summary>
        /// The list arrives asynchronously through OnFirmwaresListReceived; the wait cursor set
        /// here is reset there.
        /// </summary>
        public void Run()
        {
            Cursor = Cursors.WaitCursor;

            FirmwaresRequester firmwaresRequester = new FirmwaresRequester(currentProduct.firmware.id);
            firmwaresRequester.GetList(OnFirmwaresListReceived, "");
        }

        /// <summary>
        /// Looks up the selected version by its text, and the first match wins if versions repeat.
        /// With no match, the earlier version and URL remain.
        /// </summary>
        private void SetSelectedFirmwareInformation()
        {
            if (cbFirmwareVersion.SelectedIndex == -1)
            {
                return;
            }
            string selectedVersion = cbFirmwareVersion.SelectedItem.ToString();
            foreach(OnlineFirmware firmware in firmwares)
            {
                if (selectedVersion.Equals(firmware.version))
                {
                    firmwareVersion = firmware.version;
                    firmwareDownloadUrl = firmware.url;
                    break;
                }
            }
        }

        private void cbFirmwareVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSelectedFirmwareInformation();
        }

        private void rbProgramFolder_Click(object sender, EventArgs e)
        {
            method = METHOD_PROGRAMFOLDER;
            outputPath = programFolder;
            enableNextCallback();
        }

        private void rbUserFolder_Click(object sender, EventArgs e)
        {
            method = METHOD_USERFOLDER;
            outputPath = userFolder;
            enableNextCallback();
        }

        /// <summary>
        /// Takes the path from lblWhere. Next is enabled for any non-blank text, without checking
        /// that the directory exists.
        /// </summary>
        private void rbElseWhere_Click(object sender, EventArgs e)
        {
            method = METHOD_ELSEWHERE;
            outputPath = lblWhere.Text.Trim();
            if (outputPath.Trim().Equals(""))
            {
                disableNextCallback();
            }
            else
            {
                enableNextCallback();
            }
        }
        /// <summary>
        /// Empty paths and paths that are not existing directories are ignored.
        /// </summary>
        private void OpenLabelFolder(string directoryName)
        {
            if (string.IsNullOrEmpty(directoryName))
                return;
            if (Directory.Exists(directoryName))
            {
                FuuUtils.OpenUrl(directoryName);
            }
        }

        private void BtnProgramFolderOpenClick(object sender, EventArgs e)
        {
            OpenLabelFolder(lblProgramFolder.Text);
        }

        private void BtnUserFolderOpenClick(object sender, EventArgs e)
        {
            OpenLabelFolder(lblUserFolder.Text);
        }

        private void BtnWhereOpenClick(object sender, EventArgs e)
        {
            OpenLabelFolder(lblWhere.Text);
        }

        /// <summary>
        /// On OK the chosen path is saved under "userDefinedFolder", so the next Load preselects
        /// it. On cancel, outputPath and the shown path are cleared and Next is disabled, whichever
        /// choice was selected before.
        /// </summary>
        private void BtnBrowseClick(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                lblWhere.Text = outputPath = folderBrowserDialog1.SelectedPath;
                method = METHOD_ELSEWHERE;
                AppConfig.WriteSettingString("userDefinedFolder", outputPath);
                enableNextCallback();
                SetClickableLabels();
                return;
            }
            disableNextCallback();
            lblWhere.Text = outputPath = "";
        }
    }
}

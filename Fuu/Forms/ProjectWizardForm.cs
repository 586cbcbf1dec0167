/*
 * Builds and saves a flashing project through two pages hosted in one form. Page 1 fills the
 * product list from the catalog on Load and refills the method and device boxes whenever the
 * product changes; Next turns on only when a product, its active flasher and a usable name are all
 * present. Next then places a fresh firmware page in pnlFirmware, and that page's callbacks switch
 * Finish on or off only while it is still the current page. Finish takes a file name from the
 * firmware address, downloads the file on the UI thread, and saves a FlasherProject under the
 * typed name. The fields page, product and firmwarePage hold the state that every handler checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

using Fuu.Classes;

using VeldaNix.LibCs;

namespace Fuu.Forms
{
    /// <summary>
    /// Creates a project in two pages: the product, its flash method, the device and the project's
    /// name; then the firmware version to download and where to keep it.
    /// </summary>
    public partial class ProjectWizardForm : Form
    {
        /// <summary>
        /// The firmware page calls these to switch the wizard's Finish button on or off;
        /// btnNext_Click binds them to SetFinishEnabled.
        /// </summary>
        public delegate void EnableNexButtonCallback();
        public delegate void DisableNexButtonCallback();

        /// <summary>
        /// Stored in page, which ShowPage, CanGoNext, SetFinishEnabled and btnFinish_Click all
        /// check.
        /// </summary>
        private const int PAGE_PRODUCT = 1;
        private const int PAGE_FIRMWARE = 2;

        /// <summary>
        /// Item i of cbProduct is products[i], because the combo box is filled from this list in
        /// the same order.
        /// </summary>
        private readonly List<Product> products = new List<Product>();
        /// <summary>
        /// The chosen product, or null when none is selected; its active flasher and device are set
        /// on page 1 and read at Finish.
        /// </summary>
        private Product product;
        /// <summary>
        /// The firmware page now shown, or null on page 1 after Back; a callback from any other
        /// page is ignored.
        /// </summary>
        private WizardSelectFirmwareForm firmwarePage;
        private int page = PAGE_PRODUCT;

        /// <summary>
        /// The name the project was saved under, once the wizard ended with OK.
        /// </summary>
        public string ProjectName { get; private set; }

        public ProjectWizardForm()
        {
            InitializeComponent();
        }

        private void ProjectWizardForm_Load(object sender, EventArgs e)
        {
            // Products are loaded before ShowPage, so the UpdateNextButton call inside ShowPage
            // already sees the selected product.
            LoadProducts();
            ShowPage(PAGE_PRODUCT);
        }

        /// <summary>
        /// Fills the product list from the catalog; a product the catalog describes badly is left
        /// out.
        /// </summary>
        private void LoadProducts()
        {
            XmlDocument catalog;
            try
            {
                // If the catalog can't be read the list stays empty, product stays null, and Next
                // can never be enabled.
                catalog = FlasherConfig.LoadCatalog(null);
            }
            catch (Exception ex)
            {
                FuuUtils.ShowError("Unable to read the product catalog: " + ex.Message, "Error", MessageBoxIcon.Error);
                return;
            }

            // Each product is parsed on its own, so one bad entry leaves out only itself.
            foreach (XmlNode node in catalog.SelectNodes("/products/product"))
            {
                try
                {
                    products.Add(Product.CreateFromNode(node));
                }
                catch (Exception ex)
                {
                    Logger.Error("Skipping a product of the catalog: " + ex.Message);
                }
            }

            cbProduct.BeginUpdate();
            cbProduct.Items.Clear();
            foreach (Product p in products)
            {
                // The title is shown when present, else the id.
                cbProduct.Items.Add(string.IsNullOrEmpty(p.title) ? p.id : p.title);
            }
            cbProduct.EndUpdate();

            // With an empty catalog nothing is selected and product stays null.
            if (cbProduct.Items.Count > 0)
            {
                cbProduct.SelectedIndex = 0;
            }
        }

        #region Page 1: product, method, device and name

        private void cbProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = cbProduct.SelectedIndex;
            // An index of -1, meaning no selection, gives a null product.
            product = ((index >= 0) && (index < products.Count)) ? products[index] : null;

            cbMethod.BeginUpdate();
            cbMethod.Items.Clear();
            if (product != null)
            {
                foreach (FlasherConfig config in product.supportedFlasherConfigs)
                {
                    cbMethod.Items.Add(config.MethodAsString());
                }
            }
            cbMethod.EndUpdate();

            // The list offers the selecter's choices, but the box's typed text is what
            // btnNext_Click reads.
            cbDevice.Items.Clear();
            if ((product != null) && (product.selecter != null))
            {
                foreach (string choice in product.selecter.Choices())
                {
                    cbDevice.Items.Add(choice);
                }
            }

            // A product with no methods gets -1, the value an empty combo box's SelectedIndex has.
            if (cbMethod.Items.Count > 0)
            {
                cbMethod.SelectedIndex = 0;
            }
            else if (product != null)
            {
                product.SelectFlasherConfig(-1);
            }

            // Set after the method is chosen, because DefaultDevice may fall back to the active
            // flasher's device.
            cbDevice.Text = DefaultDevice();
            UpdateNextButton();
        }

        private void cbMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (product == null)
            {
                return;
            }

            // Taken before SelectFlasherConfig because the default can depend on the active
            // flasher. For example, if the box holds method A's default "A" and method B's default
            // is "B", the box becomes "B", while a typed "X" is kept.
            string previousDefault = DefaultDevice();
            product.SelectFlasherConfig(cbMethod.SelectedIndex);

            // A device the user typed is kept; the default one follows the method.
            if (cbDevice.Text.Trim().Equals("") || cbDevice.Text.Equals(previousDefault))
            {
                cbDevice.Text = DefaultDevice();
            }
            UpdateNextButton();
        }

        /// <summary>
        /// The product's default device, else the one of its chosen flash method.
        /// </summary>
        private string DefaultDevice()
        {
            if (product == null)
            {
                return "";
            }
            // A default set on the selecter wins over the method's default; "" is returned when
            // neither exists.
            if ((product.selecter != null) && !string.IsNullOrEmpty(product.selecter.Default))
            {
                return product.selecter.Default;
            }
            if ((product.activeProductFlasher != null) && (product.activeProductFlasher.DefaultDevice != null))
            {
                return product.activeProductFlasher.DefaultDevice;
            }
            return "";
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            UpdateNextButton();
        }

        /// <summary>
        /// The name becomes a file name, so it must not be blank nor hold a character a file name
        /// can't.
        /// </summary>
        private bool IsNameValid(string name)
        {
            // "   " fails the blank test and "my/proj" fails the character test, because '/' is
            // not allowed in a file name.
            return !name.Trim().Equals("") && (name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0);
        }

        /// <summary>
        /// Page 1 is complete: a product, a method and a valid name.
        /// </summary>
        private bool CanGoNext()
        {
            // The page test makes this false on page 2, so a late Next click does nothing there.
            return (page == PAGE_PRODUCT) && (product != null) && (product.activeProductFlasher != null) && IsNameValid(txtName.Text);
        }

        private void UpdateNextButton()
        {
            // On page 2, Next stays disabled as ShowPage left it.
            if (page != PAGE_PRODUCT)
            {
                return;
            }
            btnNext.Enabled = CanGoNext();
        }

        #endregion

        #region Page 2: the firmware

        private void btnNext_Click(object sender, EventArgs e)
        {
            if (!CanGoNext())
            {
                return;
            }

            string name = txtName.Text.Trim();
            // Names are compared ignoring case; answering No keeps the user on page 1 with nothing
            // changed.
            if (FlasherProject.List().Exists(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                if (MessageBox.Show(this, "A project named " + name + " already exists. Replace it?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
            }

            string device = cbDevice.Text.Trim();
            // A blank device is stored as null.
            product.activeDevice = device.Equals("") ? null : device;

            // A page of its own for every visit: its Load and its request run once. A page left
            // with Back stays hidden, and its late callbacks no longer reach the buttons.
            if (firmwarePage != null)
            {
                firmwarePage.Visible = false;
            }

            // Each lambda captures its own newPage, so SetFinishEnabled can tell which page sent a
            // call.
            WizardSelectFirmwareForm newPage = new WizardSelectFirmwareForm();
            newPage.TopLevel = false;
            newPage.FormBorderStyle = FormBorderStyle.None;
            newPage.Dock = DockStyle.Fill;
            newPage.SetProduct(product);
            newPage.SetNextButtonCallbacks(
                new EnableNexButtonCallback(() => SetFinishEnabled(newPage, true)),
                new DisableNexButtonCallback(() => SetFinishEnabled(newPage, false)));
            firmwarePage = newPage;

            // ShowPage runs first so that page is already PAGE_FIRMWARE when callbacks arrive; it
            // also leaves Finish off until the firmware page turns it on. Run is called only after
            // the page is shown.
            ShowPage(PAGE_FIRMWARE);
            pnlFirmware.Controls.Add(newPage);
            newPage.Show();
            newPage.BringToFront();
            newPage.Run();
        }

        private void SetFinishEnabled(WizardSelectFirmwareForm sender, bool enabled)
        {
            // Callbacks may come from another thread, so they are moved to the UI thread before
            // touching the button.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => SetFinishEnabled(sender, enabled)));
                return;
            }
            if ((sender == firmwarePage) && (page == PAGE_FIRMWARE))
            {
                btnFinish.Enabled = enabled;
            }
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Clearing firmwarePage makes the hidden page's later callbacks fail the sender check.
            if (firmwarePage != null)
            {
                firmwarePage.Visible = false;
                firmwarePage = null;
            }
            ShowPage(PAGE_PRODUCT);
        }

        private void btnFinish_Click(object sender, EventArgs e)
        {
            if ((page != PAGE_FIRMWARE) || (firmwarePage == null))
            {
                return;
            }

            // Both values are read from the firmware page as they stand when Finish is clicked.
            string url = firmwarePage.firmwareDownloadUrl;
            string folder = firmwarePage.outputPath;

            if (string.IsNullOrEmpty(url))
            {
                FuuUtils.ShowError("Please choose a firmware version.", "Error", MessageBoxIcon.Exclamation);
                return;
            }
            if (string.IsNullOrEmpty(folder))
            {
                FuuUtils.ShowError("Please choose where to save the firmware.", "Error", MessageBoxIcon.Exclamation);
                return;
            }

            string fileName;
            try
            {
                // The name is the last segment of the unescaped path, so a path
                // "/fw/image%201.bin" gives "image 1.bin"; a path ending in "/" gives "", which is
                // rejected below.
                fileName = Path.GetFileName(Uri.UnescapeDataString(new Uri(url).AbsolutePath));
            }
            catch (UriFormatException ex)
            {
                FuuUtils.ShowError("The firmware's address " + url + " is not valid: " + ex.Message, "Error", MessageBoxIcon.Error);
                return;
            }
            if (string.IsNullOrEmpty(fileName) || (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
            {
                FuuUtils.ShowError("The firmware's address " + url + " does not name a file.", "Error", MessageBoxIcon.Error);
                return;
            }

            string file = Path.Combine(folder, fileName);

            // The download blocks the UI thread, so the buttons are disabled first and Refresh
            // repaints the label before the message loop stalls.
            btnBack.Enabled = false;
            btnFinish.Enabled = false;
            btnCancel.Enabled = false;
            Cursor = Cursors.WaitCursor;
            lblStep.Text = "Downloading " + fileName + "...";
            lblStep.Refresh();

            Exception error = null;
            try
            {
                // Creates the folder if it is missing; any failure here or in the download is
                // caught below.
                Directory.CreateDirectory(folder);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, file);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while downloading " + url + ": " + ex.Message);
                error = ex;
                // A failed download may leave a partial file behind.
                if (File.Exists(file))
                {
                    // An error while deleting is ignored so that the download error is the one
                    // reported.
                    try { File.Delete(file); } catch (Exception) { }
                }
            }
            finally
            {
                // Runs whether or not the download worked. Finish is enabled again so the user can
                // retry, and the step label is restored.
                Cursor = Cursors.Default;
                btnBack.Enabled = true;
                btnCancel.Enabled = true;
                btnFinish.Enabled = true;
                ShowStepText();
            }

            if (error != null)
            {
                FuuUtils.ShowError("Unable to download the firmware: " + error.Message, "Error", MessageBoxIcon.Error);
                return;
            }

            string name = txtName.Text.Trim();
            // The project uses the active flasher, the downloaded file and the device, which may
            // be null. On failure the wizard stays open for another try.
            FlasherProject project = FlasherProject.Create(product.activeProductFlasher, file, product.activeDevice, null);
            if ((project == null) || !project.Save(name))
            {
                FuuUtils.ShowError("Unable to save the project " + name + ".", "Error", MessageBoxIcon.Error);
                return;
            }

            // ProjectName is set only on this success path, before the dialog closes with OK.
            ProjectName = name;
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        private void ShowPage(int newPage)
        {
            // Every page change disables Finish and Next; UpdateNextButton then turns Next back on
            // for a complete page 1. Back is enabled only on page 2.
            page = newPage;

            pnlProduct.Visible = (page == PAGE_PRODUCT);
            pnlFirmware.Visible = (page == PAGE_FIRMWARE);

            btnBack.Enabled = (page == PAGE_FIRMWARE);
            btnFinish.Enabled = false;
            btnNext.Enabled = false;
            ShowStepText();
            UpdateNextButton();
        }

        private void ShowStepText()
        {
            // Any page other than page 1 shows the step 2 text.
            if (page == PAGE_PRODUCT)
            {
                lblStep.Text = "Step 1 of 2: choose the product, how to flash it and name the project.";
            }
            else
            {
                lblStep.Text = "Step 2 of 2: choose the firmware version and where to save it.";
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // ProjectName stays null when the wizard is cancelled.
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}

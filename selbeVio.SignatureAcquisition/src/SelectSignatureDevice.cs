/*
 * Lets the user pick a signature tablet model from a grid of known models and records that choice
 * in a device settings file. On load, the grid is bound to the model list. If the settings file
 * exists, the acquisition control's system type and the label are refreshed from it, and the row
 * whose id matches its DeviceID element is selected. Clicking OK copies the chosen model's ini
 * data to the settings path, then asks the acquisition control to configure itself from that file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

namespace selbeVio.SignatureAcquisition
{
    public partial class SelectSignatureDevice
    {
        #region Members

        private string mDeviceSettingsPath;
        private List<TabletModel> mSignatureSystemSettings;
        private AcquisitionControl mSignatureAcquisitionControl;

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// The arguments are only stored here; they are read later in the Load and OK handlers, so
        /// the list and path must be ready before the dialog is shown.
        /// </summary>
        public SelectSignatureDevice(List<TabletModel> signatureSystemSettings, string deviceSettingsPath, AcquisitionControl signatureAcquisitionControl)
        {
            InitializeComponent();

            this.mSignatureSystemSettings = signatureSystemSettings;
            this.mDeviceSettingsPath = deviceSettingsPath;
            this.mSignatureAcquisitionControl = signatureAcquisitionControl;
        }

        #endregion

        #region Events

        public void SelectTablet_Load(object sender, EventArgs e)
        {

            // bind the data source to the datagrid
            this.TabletDataGridView.AutoGenerateColumns = false;

            // With AutoGenerateColumns off, only the designer columns appear, each bound by
            // DataPropertyName to a TabletModel property such as id or sigPlusIni; clearing the
            // selection afterwards leaves no row chosen unless the settings file names a known
            // device.
            this.TabletDataGridView.DataSource = this.mSignatureSystemSettings;
            this.TabletDataGridView.ClearSelection();

            if (File.Exists(mDeviceSettingsPath) == true)
            {
                // Get the tablet model type
                (this.mSignatureAcquisitionControl).SignatureSystemType = SignatureDeviceTools.GetSignatureSystemType(mDeviceSettingsPath);
                this.CurrentTabletLabel.Text = "Current Tablet: " + this.mSignatureAcquisitionControl.GetDescription(this.mDeviceSettingsPath);

                // find what the current tablet in the xml
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver keeps Load from fetching external DTDs or entities referenced by
                // the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(this.mDeviceSettingsPath);
                XmlNode deviceID = xmlDoc.SelectSingleNode("SystemSettings/DeviceID");

                if (deviceID != null)
                {
                    // DeviceID text that is not an integer makes int.Parse throw out of this Load
                    // handler.
                    int currentDeviceID = int.Parse(deviceID.InnerText);

                    // Zero or a negative id leaves every row unselected; for example, DeviceID 5
                    // selects the first row whose hidden TabletIDColumn holds 5.
                    if (currentDeviceID > 0)
                    {
                        // select the same id from the list of known devices
                        for (var i = 0; i <= ((this.TabletDataGridView.Rows.Count) - 1); i++)
                        {
                            DataGridViewRow row = this.TabletDataGridView.Rows[i];

                            // The cast expects the hidden id cell to hold a boxed int, as bound
                            // from TabletModel.id.
                            if ((int)row.Cells["TabletIDColumn"].Value == currentDeviceID)
                            {
                                row.Selected = true;
                                break;
                            }
                        }
                    }
                }
            }
            else 
            {
                // Without a settings file the system type is left as it was.
                this.CurrentTabletLabel.Text = "Not selected";
            }
        }

        public void SelectButton_Click(object sender, EventArgs e)
        {
            // MultiSelect is off in the designer, so the count is either zero or one.
            if (this.TabletDataGridView.SelectedRows.Count == 1)
            {
                int tabletID = (int)this.TabletDataGridView.SelectedRows[0].Cells["TabletIDColumn"].Value;

                TabletModel row = this.mSignatureSystemSettings.FirstOrDefault(t => t.id == tabletID);

                // The file is written before it is checked, so a failed check keeps the new
                // settings and only shows a notice.
                if (SignatureDeviceTools.CopyConfigFile(row.id, row.sigPlusIni, this.mDeviceSettingsPath) == true)
                {
                    // try to open it to check if the selected tablet is actually a valid one
                    if ((this.mSignatureAcquisitionControl.ConfigureSignatureSystem(this.mDeviceSettingsPath) == false))
                    {
                        MessageBox.Show(this, "The selected device has been set but was not verified to be working." + Environment.NewLine + ("If the current settings do not work, make sure the device is properly connected or select another model."), "Device Selection", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    }
                }
            }
            else 
            {
                MessageBox.Show(this, "Select a signature device to capture signatures.", "Select a Signature Device to Continue", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
        }

        #endregion
    }
}

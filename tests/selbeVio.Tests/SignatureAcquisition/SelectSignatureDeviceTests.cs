/*
 * Drives the tablet-selection dialog against a per-test temporary settings file. The
 * default-tablet lookup runs first to create that file, then the dialog is shown on a host form
 * and worked through its grid and buttons. One test checks that confirming another row rewrites
 * the XML and retargets the host control; the other checks that closing leaves the file
 * byte-identical.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using selbeVio.SignatureAcquisition;
using selbeVio.SignatureAcquisition.Common;
using Xunit;

namespace selbeVio.Tests.SignatureAcquisition
{
    [Collection("WinForms")]
    public class SelectSignatureDeviceTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance keeps runs from sharing a settings file; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "sigdev-" + Guid.NewGuid().ToString("N"));
        private readonly string mSettings;
        /// <summary>
        /// Tablet 9 is flagged default, so the dialog should open on it.
        /// </summary>
        private readonly List<TabletModel> mTablets = new List<TabletModel>
        {
            new TabletModel { id = 3, model = "T-LBK462", description = "SigLite LCD 1x5", isLcd = true, sigPlusIni = AcquisitionControlTests.TopazIni },
            new TabletModel { id = 9, model = "VF-1", description = "Verifast pad", sigPlusIni = "SystemType=Verifast\nHostName=127.0.0.1\nPort=5051", isDefault = true }
        };

        public SelectSignatureDeviceTests()
        {
            mSettings = Path.Combine(mFolder, "TabletSettings.xml");
        }

        public void Dispose()
        {
            if (Directory.Exists(mFolder))
                Directory.Delete(mFolder, true);
        }

        /// <summary>
        /// Single throws unless exactly one row is selected, so this also checks single selection.
        /// </summary>
        private int SelectedID(SelectSignatureDevice dialog) => (int)dialog.TabletDataGridView.SelectedRows.Cast<DataGridViewRow>().Single().Cells["TabletIDColumn"].Value;

        [Fact]
        public void OkWritesTheChosenTabletAndReconfiguresTheControl()
        {
            // Runs before the dialog so the settings file already names tablet 9 when the dialog
            // opens.
            Assert.Same(mTablets[1], SignatureDeviceTools.GetDefaultTablet(mTablets, mSettings));
            using (var form = new HostForm())
            using (var dialog = new SelectSignatureDevice(mTablets, mSettings, form.Control))
            {
                form.Show();
                dialog.Show();
                Assert.Equal(9, SelectedID(dialog));
                Assert.Equal("Current Tablet: 127.0.0.1:5051", dialog.CurrentTabletLabel.Text);

                // Without clearing, tablet 9 would stay selected beside tablet 3.
                dialog.TabletDataGridView.ClearSelection();
                dialog.TabletDataGridView.Rows.Cast<DataGridViewRow>().First(r => (int)r.Cells["TabletIDColumn"].Value == 3).Selected = true;
                dialog.SelectButton.PerformClick();

                var written = new XmlDocument();
                written.Load(mSettings);
                Assert.Equal("3", written.SelectSingleNode("SystemSettings/DeviceID").InnerText);
                Assert.Equal("SigLite LCD 1x5", written.SelectSingleNode("SystemSettings/Tablet/TabletModel").InnerText);
                Assert.Equal(SystemType.Topaz, form.Control.SignatureSystemType);
            }
        }

        [Fact]
        public void CancelChangesNothing()
        {
            // Creates the settings file whose bytes become the baseline.
            SignatureDeviceTools.GetDefaultTablet(mTablets, mSettings);
            byte[] before = File.ReadAllBytes(mSettings);
            using (var form = new HostForm())
            using (var dialog = new SelectSignatureDevice(mTablets, mSettings, form.Control))
            {
                dialog.Show();
                dialog.TabletDataGridView.Rows[0].Selected = true;
                // Even after the selection changed, closing must report Cancel and write nothing.
                dialog.CloseButton.PerformClick();
                Assert.Equal(DialogResult.Cancel, dialog.DialogResult);
            }
            Assert.Equal(before, File.ReadAllBytes(mSettings));
        }
    }
}

/*
 * Picks the form set used to recognize a document package, then collects signer counts, inside a
 * modal dialog whose layout TogglePanels switches between a progress view and two selection views.
 * OnLoad tries, in order, a form set named by the "formset" query string parameter, automatic
 * recognition through RecognizeFormSet, and finally manual choice through the two combo boxes.
 * Whichever way a set is found, it lands in SelectedFormSet, its DocumentSigners list is bound to
 * the signer grid, and SelectFormButton_Click downloads its forms and closes with OK. The
 * _combosBinding flag stops handlers from firing while combo data sources are rebound, and each
 * binding step then calls the next handler once by hand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using selbeVio.Common.FormLibrary;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.Common.FormsProcessing;
using selbeVio.eSign.Properties;

namespace selbeVio.eSign
{
    public partial class SelectFormSetForm
    {
        public FormSet SelectedFormSet { get; private set; }
        /// <summary>
        /// True only when a form set is selected and at least one of its signer types has a
        /// RemoteSignerCount above zero; with no selection it returns false.
        /// </summary>
        public bool HasRemoteSigners
        {
            get
            {
                var ret = false;
                if (SelectedFormSet != null)
                {
                    return SelectedFormSet.DocumentSigners.Any(s => s.RemoteSignerCount > 0);
                }
                return ret;
            }
        }

        public SelectFormSetForm(FormsRecognition recognitionEngine, Stream packageStream, ConcurrentDictionary<int, Page> pages)
        {
            InitializeComponent();
            _formsRecognition = recognitionEngine;
            _packageStream = packageStream;
            _pages = pages;
            SignerDataGridView.AutoGenerateColumns = false;
            SignerDataGridView.AutoSize = true;
            SignerDataGridView.Columns["RemoteSignerCountColumn"].Visible = false;
        }

        /// <summary>
        /// Any exception while finding the form set is logged and swallowed, so a failed lookup or
        /// recognition falls through to manual selection with SelectedFormSet still null.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                if (EsignEnvironment.QueryStringParams.ContainsKey("formset"))
                {
                    TogglePanels(PanelMode.FormsDownload);
                    // GetFormSetById throws when the server returns nothing, so a numeric id that
                    // is not found lands in the catch below and skips recognition entirely.
                    SelectedFormSet = await GetFormSetByIdOrName(EsignEnvironment.QueryStringParams["formset"]);
                }
                if (SelectedFormSet == null)
                {
                    TogglePanels(PanelMode.DetermineFormSet);
                    var formSetId = await RecognizeFormSet(_formsRecognition, _packageStream);
                    // RecognizeFormSet returns 0 when no form set matched, so this check is how
                    // "no match" is told apart from a real id.
                    if (formSetId > 0)
                    {
                        SelectedFormSet = await GetFormSetById(formSetId);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteEntry(Log.SeverityType.Critical, string.Concat("Unable to get form set: ", exc.Message));
            }

            if (SelectedFormSet != null)
            {
                // When SetSigners could fill counts from the query string (or there are no signer
                // types), the dialog downloads the forms and closes itself without showing any
                // selection UI.
                if (SetSigners())
                {
                    TogglePanels(PanelMode.FormsDownload);
                    await SelectedFormSet.LoadFormsAsync();
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    TogglePanels(PanelMode.SelectSigners);
                    LoadSigners(SelectedFormSet.DocumentSigners);
                }
            }
            else
            {
                TogglePanels(PanelMode.SelectFormSetAndSigners);
                LoadGroups();
            }
        }
        /// <summary>
        /// Positive integers are treated as form set ids. Anything else, including "0" or negative
        /// numbers, goes through a case-insensitive name search across the cached groups.
        /// </summary>
        internal static async Task<FormSet> GetFormSetByIdOrName(string idOrName)
        {
            FormSet formset = null;
            Log.WriteEntry(Log.SeverityType.Debug, "Enter GetFormSetByIdOrName()");
            var idOrNameInt = 0;
            if (int.TryParse(idOrName, out idOrNameInt) && idOrNameInt > 0)
            {
                formset = await GetFormSetById(idOrNameInt);
            }
            else
            {
                // The name matched here is read from the "formset" query string parameter, and the
                // first group in list order that contains it wins.
                var formSetName = EsignEnvironment.QueryStringParams["formset"];
                var formSets = await GetFormSetGroups();
                foreach(var group in formSets)
                {
                    var formsetInfo = group.formSets.FirstOrDefault(f => f.name.Equals(formSetName, StringComparison.InvariantCultureIgnoreCase));
                    if(formsetInfo != null)
                    {
                        formset = await GetFormSetById(formsetInfo.id);
                        break;
                    }
                }
            }
            if(formset == null)
            {
                Log.WriteEntry(Log.SeverityType.Information, string.Format("Form set {0} was not found", idOrName));
            }
            Log.WriteEntry(Log.SeverityType.Debug, "Exit GetFormSetByIdOrName()");
            return formset;
        }

        /// <summary>
        /// Fills the form set combo for the chosen group and preselects the form set last saved in
        /// settings if it belongs to this group.
        /// </summary>
        public void FormGroupComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_combosBinding && FormGroupComboBox.SelectedItem != null)
            {
                var formSets = ((FormSetGroupModel)FormGroupComboBox.SelectedItem).formSets;

                // Setting DataSource changes the selected value, so the flag keeps
                // FormSetComboBox_SelectedValueChanged from fetching form sets during rebinding;
                // it is then called once explicitly with the final selection.
                _combosBinding = true;
                FormSetComboBox.DataSource = formSets;
                FormSetComboBox.DisplayMember = "name";
                FormSetComboBox.ValueMember = "id";
                //Bind last selected formset for this group
                var lastFormSet = formSets.FirstOrDefault(fs => fs.id == Settings.Default.LastFormSet);
                if (lastFormSet != null)
                {
                    FormSetComboBox.SelectedItem = lastFormSet;
                }
                _combosBinding = false;
                FormSetComboBox_SelectedValueChanged(FormGroupComboBox, new EventArgs());
            }
        }

        /// <summary>
        /// Downloads the chosen form set and shows its signers. Both combos and the OK button are
        /// disabled while the request runs so a second selection cannot start another load.
        /// </summary>
        public async void FormSetComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (_combosBinding)
            {
                return;
            }
            if (FormSetComboBox.SelectedIndex == -1)
            {
                SelectFormButton.Enabled = false;
                SignerDataGridView.DataSource = null;
            }
            else
            {
                var formSetInfo = ((ItemInfoModel)FormSetComboBox.SelectedItem);
                try
                {
                    FormSetComboBox.Enabled = false;
                    FormGroupComboBox.Enabled = false;
                    SelectFormButton.Enabled = false;
                    UseWaitCursor = true;
                    SelectedFormSet = await GetFormSetById(formSetInfo.id);
                    LoadSigners(SelectedFormSet.DocumentSigners);
                }
                catch
                {
                    UseWaitCursor = false;
                    SignerDataGridView.Cursor = Cursor;
                    ShowError("Unable to get the selected form set: An error occurred while sending the request. Please make sure you have a proper connection to the Selbevio server.");
                    // Clearing the selection raises this handler again with index -1, which
                    // disables OK and unbinds the grid, so no signers of the failed set remain
                    // visible.
                    FormSetComboBox.SelectedIndex = -1;
                }
                finally
                {
                    FormSetComboBox.Enabled = true;
                    FormGroupComboBox.Enabled = true;
                    // The finally block runs after the catch as well, so the OK button is enabled
                    // only while a form set is selected; the catch has cleared a failed one.
                    SelectFormButton.Enabled = FormSetComboBox.SelectedIndex > -1;
                    UseWaitCursor = false;
                    SignerDataGridView.Cursor = Cursor;
                }
            }
        }

        /// <summary>
        /// Saves the chosen group and form set only when the combos hold a selection; in
        /// SelectSigners mode the combos were never bound, so settings are left as they were.
        /// </summary>
        public async void SelectFormButton_Click(object sender, EventArgs e)
        {
            if (FormSetComboBox.SelectedIndex > -1)
            {
                Settings.Default.LastFormSetGroup = ((FormSetGroupModel)FormGroupComboBox.SelectedItem).id;
                Settings.Default.LastFormSet = ((ItemInfoModel)FormSetComboBox.SelectedItem).id;
            }
            bool hasRemoteSigners = false;
            // Remembered so the dialog can return to the same view if the remote signers dialog is
            // cancelled.
            var initialMode = _panelMode;
            TogglePanels(PanelMode.FormsDownload);
            await SelectedFormSet.LoadFormsAsync();
            // Cleared first so that clicking OK again after cancelling the remote dialog does not
            // add the remote signers twice.
            SelectedFormSet.RemoteDocumetSigners.Clear();
            foreach(var signer in SelectedFormSet.DocumentSigners)
            {
                if(signer.RemoteSignerCount > 0)
                {
                    for (var i = 0; i < signer.RemoteSignerCount; i++)
                    {
                        // Remote signers are numbered after the in-person ones of the same type:
                        // with SignerCount 2 and RemoteSignerCount 2 the remote signers get
                        // numbers 3 and 4.
                        var remoteSigner = new RemoteDocumentSigner(signer.SignerType)
                        {
                            SignerNumber = signer.SignerCount + i + 1
                        };
                        SelectedFormSet.RemoteDocumetSigners.Add(remoteSigner);
                    }
                    hasRemoteSigners = true;
                }
            }
            if (hasRemoteSigners)
            {
                // This dialog is hidden rather than closed so that a cancelled remote signers
                // dialog can show it again in its earlier mode.
                Hide();
                using (var remoteSignersForm = new RemoteSignersForm())
                {
                    remoteSignersForm.PackageFormSet = SelectedFormSet;
                    if (remoteSignersForm.ShowDialog(Owner) == DialogResult.OK)
                    {
                        DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        TogglePanels(initialMode);
                        Show();
                    }
                }
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Only cells being edited are checked, which means the two count columns, because the
        /// signer type column is read-only. Showing an empty tooltip clears any earlier message.
        /// Setting e.Cancel keeps focus in the cell until the value parses as an integer from 0
        /// through 25, so "abc" and 26 are both rejected.
        /// </summary>
        public void SignerDataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (SignerDataGridView.IsCurrentCellInEditMode)
            {
                SignerCountToolTip.Show("", SignerDataGridView.EditingControl);
                int signerCount;
                if (!int.TryParse(e.FormattedValue.ToString(), out signerCount))
                {
                    SignerCountToolTip.Show("Signer count must be numeric", SignerDataGridView.EditingControl);
                    e.Cancel = true;
                    return;
                }
                if (signerCount < 0 || signerCount > 25)
                {
                    SignerCountToolTip.Show("Signer count must be between 0 and 25", SignerDataGridView.EditingControl);
                    e.Cancel = true;
                    return;
                }
                SignerCountToolTip.Show("", SignerDataGridView.EditingControl);
            }
        }

        /// <summary>
        /// Sorts rows by the first column, the signer type, in ascending order each time a new
        /// signer list is bound.
        /// </summary>
        public void SignerDataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            SignerDataGridView.Sort(SignerDataGridView.Columns[0], ListSortDirection.Ascending);
        }


        /// <summary>
        /// Static cache shared by every instance of the dialog. A null result from the server is
        /// not stored, so the next call tries again; Dispose resets it to null, so the next dialog
        /// fetches fresh groups.
        /// </summary>
        private static List<FormSetGroupModel> _formSetGroups;
        private async static Task<List<FormSetGroupModel>> GetFormSetGroups()
        {
            if (_formSetGroups == null)
            {
                _formSetGroups = await ServerTools.GetFormSetGroups();
            }
            return _formSetGroups;
        }

        /// <summary>
        /// Runs on a thread-pool thread and tries each unique form set from the groups in turn,
        /// stopping at the first one whose key forms match the package. The return inside the
        /// lambda only ends the loop; the method itself returns 0 when nothing matched.
        /// </summary>
        private async Task<int> RecognizeFormSet(FormsRecognition formsRecognition, Stream package)
        {
            var matchedFormSetId = 0;
            Log.WriteEntry(Log.SeverityType.Debug, "Enter RecognizeFormSet()");
            await Task.Run(async () =>
            {
                var formSetGroups = await GetFormSetGroups();
                if(formSetGroups != null)
                {
                    var uniqueFormSetIds = FormSet.GetUniqueFormSets(formSetGroups);
                    // One package model is reused across every attempt, so barcodes read from the
                    // pages in an earlier attempt stay in pageBarcodes for the later ones.
                    var packageModel = new DetermineFormSetPackageModel
                    {
                        packageStream = package,
                        pageCount = _pages.Count
                    };
                    foreach (var id in uniqueFormSetIds)
                    {
                        Log.WriteEntry(Log.SeverityType.Information, string.Format("Trying formset {0}", id));
                        var formSet = await ServerTools.GetFormSet(id);
                        if (formSet != null)
                        {
                            var testSet = new FormSet(formSet);
                            var forms = await testSet.GetKeyForms();
                            var match = formsRecognition.DetermineFormset(forms, formSet.keyFormDepth, packageModel);

                            // Copies barcodes found during matching onto the shared page objects,
                            // but never overwrites barcodes a page already has. The dictionary
                            // indexer throws if a reported page number is not in _pages, and that
                            // exception reaches the catch in OnLoad.
                            foreach(var pageInfo in packageModel.pageBarcodes)
                            {
                                var page = _pages[pageInfo.Key];
                                if(page.Barcodes == null)
                                {
                                    page.Barcodes = pageInfo.Value;
                                }
                            }
                            if (match)
                            {
                                matchedFormSetId = formSet.id;
                                return;
                            }
                        }
                    }
                }
            });
            Log.WriteEntry(Log.SeverityType.Information, string.Format("Matched form set: {0}", matchedFormSetId));
            Log.WriteEntry(Log.SeverityType.Debug, "Exit RecognizeFormSet()");
            return matchedFormSetId;
        }

        /// <summary>
        /// Records the mode so SelectFormButton_Click can restore it. Each case sets the window
        /// size, the caption and which panels are visible. SelectSigners enables OK directly
        /// because no combo selection is needed in that view.
        /// </summary>
        private void TogglePanels(PanelMode mode)
        {
            _panelMode = mode;
            switch (mode)
            {
                case PanelMode.DetermineFormSet:
                    Text = "Determining Form Set";
                    Size = new Size(433, 147);
                    AutoSelectLabel.Text = "Determining the set of forms to use when recognizing the pages in the document package.";
                    AutoSelectPanel.Visible = true;
                    FormsetGroupBox.Visible = false;
                    SignersGroupBox.Visible = false;
                    ButtonsPanel.Visible = false;
                    break;
                case PanelMode.SelectFormSetAndSigners:
                    Text = "Select Form Set";
                    Size = new Size(433, 472);
                    AutoSelectPanel.Visible = false;
                    FormsetGroupBox.Visible = true;
                    SignersGroupBox.Visible = true;
                    ButtonsPanel.Visible = true;
                    ButtonsPanel.Location = new Point(257, 402);
                    break;
                case PanelMode.SelectSigners:
                    Text = "Select Form Set";
                    Size = new Size(433, 280);
                    AutoSelectPanel.Visible = false;
                    FormsetGroupBox.Visible = false;
                    SignersGroupBox.Visible = true;
                    SelectFormButton.Enabled = true;
                    SignersGroupBox.Location = new Point(2, 2);
                    ButtonsPanel.Visible = true;
                    ButtonsPanel.Location = new Point(257, 214);
                    break;
                case PanelMode.FormsDownload:
                    Text = "Downloading Forms";
                    Size = new Size(433, 147);
                    AutoSelectLabel.Text = "Downloading updated forms for the selected form set.";
                    AutoSelectPanel.Visible = true;
                    FormsetGroupBox.Visible = false;
                    SignersGroupBox.Visible = false;
                    ButtonsPanel.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it. BeginInvoke posts the binding or the error
        /// message to the form's UI thread. A null result from the server shows an error and leaves
        /// both combos empty.
        /// </summary>
        private async void LoadGroups()
        {
            Log.WriteEntry(Log.SeverityType.Debug, "Enter LoadGroups()");
            var formSetGroups = await GetFormSetGroups();
            if (formSetGroups != null)
            {
                BeginInvoke(new BindGroupsComboDelegate(BindGroupsCombo), formSetGroups);
            }
            else
            {
                BeginInvoke(new ShowErrorDelegate(ShowError), "Unable to get form set groups:  An error occurred while sending the request.  Please make sure you have a proper connection to the Selbevio server.");
            }
            Log.WriteEntry(Log.SeverityType.Debug, "Exit LoadGroups()");
        }

        private void BindGroupsCombo(List<FormSetGroupModel> formSetGroups)
        {
            Log.WriteEntry(Log.SeverityType.Debug, "Enter BindGroupsCombo()");
            // The flag stops the group handler from running while the data source and selection
            // change; it is then invoked once by hand with the final selection.
            _combosBinding = true;
            FormGroupComboBox.DataSource = formSetGroups;
            FormGroupComboBox.DisplayMember = "name";
            FormGroupComboBox.ValueMember = "id";

            FormSetComboBox.DisplayMember = "name";
            FormSetComboBox.ValueMember = "id";

            //Bind last selected formset group
            var lastFormSetGroup = formSetGroups.FirstOrDefault(g => g.id == Settings.Default.LastFormSetGroup);
            if (lastFormSetGroup != null)
            {
                FormGroupComboBox.SelectedItem = lastFormSetGroup;
            }
            else if (formSetGroups.Count > 0)
            {
                FormGroupComboBox.SelectedItem = formSetGroups[0];
            }

            _combosBinding = false;
            FormGroupComboBox_SelectedIndexChanged(FormGroupComboBox, new EventArgs());
            Log.WriteEntry(Log.SeverityType.Debug, "Exit BindGroupsCombo()");
        }

        private void ShowError(string message)
        {
            MessageBox.Show(this, message, "Forms Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The grid is unbound and redrawn before the new list is bound, so rebinding raises
        /// DataSourceChanged and the grid is sorted again. The first row's in-person count cell
        /// then enters edit mode so the user can type a count straight away.
        /// </summary>
        private void LoadSigners(DocumentSignerList documentSigners)
        {
            SignerLabel.Text = "Loading signer types...";
            SelectFormButton.Enabled = false;
            SignerDataGridView.DataSource = null;
            SignerDataGridView.Refresh();
            SignerLabel.Text = "Set the Signer Count for each Signer Type.";
            SelectFormButton.Enabled = true;
            SignerDataGridView.DataSource = documentSigners;
            SignerDataGridView.Columns["RemoteSignerCountColumn"].Visible = SelectedFormSet.enableRemoteSigning;
            if (SignerDataGridView.Rows.Count > 0)
            {
                var cell = SignerDataGridView[1, 0];
                if (!cell.IsInEditMode)
                {
                    SignerDataGridView.CurrentCell = cell;
                    SignerDataGridView.BeginEdit(true);
                }
            }
        }

        /// <summary>
        /// Returns true when the form set has no signer types, or when at least one signer type,
        /// lowercased, matches a signer query string key; for example, type "Buyer" takes its count
        /// from key "buyer". Types without a key keep their current count, and a true result lets
        /// OnLoad skip the signer view.
        /// </summary>
        private bool SetSigners()
        {
            var ret = false;
            if (SelectedFormSet.DocumentSigners.Count == 0)
            {
                ret = true;
            }
            else
            {
                foreach (var signer in SelectedFormSet.DocumentSigners)
                {
                    var signerType = signer.SignerType.ToLower();
                    if (EsignEnvironment.SignerQueryStringParams.ContainsKey(signerType))
                    {
                        signer.SignerCount = EsignEnvironment.SignerQueryStringParams[signerType];
                        ret = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Wraps the server model in a FormSet and throws instead of returning null, so callers
        /// handle a missing id through exception handling.
        /// </summary>
        private async static Task<FormSet> GetFormSetById(int id)
        {
            var formset = await ServerTools.GetFormSet(id);
            if(formset != null)
            {
                return new FormSet(formset);
            }
            throw new Exception(string.Format("Unable to get form set by id {0}", id));
        }

        private enum PanelMode
        {
            DetermineFormSet,
            SelectFormSetAndSigners,
            SelectSigners,
            FormsDownload
        }

        private delegate void BindGroupsComboDelegate(List<FormSetGroupModel> formSetGroups);
        private delegate void ShowErrorDelegate(string message);
        /// <summary>
        /// True while a combo data source is being set in code, so the selection handlers ignore
        /// the change events raised by that rebinding.
        /// </summary>
        private bool _combosBinding;
        private Stream _packageStream;
        private FormsRecognition _formsRecognition;
        private ConcurrentDictionary<int, Page> _pages;
        private PanelMode _panelMode;

    }
}

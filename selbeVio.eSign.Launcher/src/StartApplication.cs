using System;
using System.Xml;
using System.Windows.Forms;
using selbeVio.eSign.Launcher.Properties;

namespace selbeVio.eSign.Launcher
{
    public partial class StartApplication
    {
        // Our internal list of application names
        private XmlNodeList mStartApplicationNodeList;

        /// <summary>
        /// Our constructor which intializes the internal list with the input application list
        /// </summary>
        /// <param name="startApplicationNodeList"></param>
        public StartApplication(XmlNodeList startApplicationNodeList)
        {
            InitializeComponent();
            // The list is only read when the form loads; each node must carry a "name" attribute.
            mStartApplicationNodeList = startApplicationNodeList;
        }

        /// <summary>
        /// Readonly property returning the index of the selected application
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        public int SelectedApplicationIndex
        {
            get
            {
                // -1 when nothing is selected; otherwise the position also indexes the node list,
                // since items are added in node order.
                return ApplicationsComboBox.SelectedIndex;
            }
        }

        /// <summary>
        /// Populate the combobox with our internal applications list from the print document
        /// and select the last one selected from settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void StartApplication_Load(object sender, EventArgs e)
        {
            for (int index = 0; index <= mStartApplicationNodeList.Count - 1; index++)
            {
                ApplicationsComboBox.Items.Add(mStartApplicationNodeList.Item(index).Attributes["name"].Value);
            }

            // Falls back to the first entry when no name was saved or it is no longer offered, so
            // the list must hold at least one application.
            if (string.IsNullOrEmpty(Settings.Default.LastStartApplication) || !ApplicationsComboBox.Items.Contains(Settings.Default.LastStartApplication))
                ApplicationsComboBox.SelectedIndex = 0;
            else
                ApplicationsComboBox.SelectedIndex = ApplicationsComboBox.Items.IndexOf(Settings.Default.LastStartApplication);
        }

        /// <summary>
        /// Save the value of the last selected application name to settings to be used on restart
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SelectApplicationButton_Click(object sender, EventArgs e)
        {
            Settings.Default.LastStartApplication = Convert.ToString(ApplicationsComboBox.SelectedItem);
            // Save persists the user-scoped setting so the choice is restored next time the form
            // loads.
            Settings.Default.Save();
        }
    }
    
}

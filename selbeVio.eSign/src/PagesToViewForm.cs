/*
 * Shows a grid of pages bound to a caller-owned BindingList<Page> and lets the user open each one
 * through a link column. Clicking a row's link raises ViewPage_Clicked with the row's first-column
 * value, then removes that page from the list, and the window closes once the list is empty. On
 * load the window is widened if needed so the whole grid fits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace selbeVio.eSign
{
    public partial class PagesToViewForm
    {
        #region Delegates

        public delegate void ViewPage_ClickedEventHandler(int filePageIndex);

        #endregion
        
        #region Events
        /// <summary>
        /// Backing delegate for ViewPage_Clicked; it stays null while no handler is attached.
        /// </summary>
        private ViewPage_ClickedEventHandler ViewPage_ClickedEvent;
        
        public event ViewPage_ClickedEventHandler ViewPage_Clicked
        {
            add
            {
                ViewPage_ClickedEvent = (ViewPage_ClickedEventHandler)Delegate.Combine(ViewPage_ClickedEvent, value);
            }
            remove
            {
                ViewPage_ClickedEvent = (ViewPage_ClickedEventHandler)Delegate.Remove(ViewPage_ClickedEvent, value);
            }
        }
        

        #endregion

        #region Constructors
        public PagesToViewForm(bool viewAllRequired, BindingList<Page> pagesToView)
        {
            InitializeComponent();

            ArchiveNoteLabel.Visible = viewAllRequired;

            PagesToViewGridView.AutoGenerateColumns = false;
            PagesToViewGridView.AutoSize = true;
            PagesToViewGridView.DataSource = pagesToView;
        }
        #endregion

        #region Methods

        #region Controller Methods

        #region Form Control Events
        public void PagesToViewGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            int filePageIndex = 0;

            // Column 3 is the View link column, and row index -1 is the header row, so header
            // clicks do nothing.
            if (e.ColumnIndex == 3 && e.RowIndex >= 0)
            {

                // Cell 0 is the Page Number column, which the designer binds to ViewPageIndex, so
                // that value is what handlers receive.
                filePageIndex = (int)PagesToViewGridView.Rows[e.RowIndex].Cells[0].Value;

                if (ViewPage_ClickedEvent != null)
                {
                    ViewPage_ClickedEvent(filePageIndex);
                }

                // The page is removed from the bound list passed in by the caller; the grid
                // follows it.
                ((BindingList<Page>)PagesToViewGridView.DataSource).RemoveAt(e.RowIndex);

                // Close the window if all pages have been viewed
                if (PagesToViewGridView.Rows.Count == 0)
                {
                    this.Close();
                }

            }
        }

        public void PagesToViewForm_Load(object sender, EventArgs e)
        {
            int hScrollbarSpace = 0;

            // This is the width the form uses besides the grid. For example, 524 - 483 = 41, so a
            // grid preferring 560 wide makes the form 601 wide.
            hScrollbarSpace = this.Width - PagesToViewGridView.Width;

            if (this.Width < PagesToViewGridView.PreferredSize.Width + hScrollbarSpace)
            {
                this.Size = new Size(PagesToViewGridView.PreferredSize.Width + hScrollbarSpace, this.Height);
            }
        }
        #endregion

        #endregion

        #endregion
    }
}

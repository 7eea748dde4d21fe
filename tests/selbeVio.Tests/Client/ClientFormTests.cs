/*
 * Shows two grid dialogs with no rest of the client running, then checks that a click or typed
 * text in their grids reaches the list or form set each dialog was given. Both tests build their
 * data in memory and show the form so its grid creates its rows.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using selbeVio.Common.FormLibrary.Models;
using selbeVio.eSign;
using Xunit;

namespace selbeVio.Tests.Client
{
    /// <summary>The client's grid windows, shown on their own: what the user clicks and types reaches the lists behind them.</summary>
    [Collection("WinForms")]
    public class ClientFormTests
    {
        [Fact]
        public void PagesToView_AClickedPageLeavesTheListAndTheOthersStay()
        {
            // Three pages with view indexes 2, 3 and 4, so row 1 is the page with view index 3:
            // the event must report it and the list must lose it.
            var pages = new BindingList<Page>(new[] { 2, 3, 4 }.Select(n => new Page { ViewPageIndex = n, FilePageIndex = n - 1 }).ToList());
            using (var form = new PagesToViewForm(false, pages))
            {
                int shown = 0;
                form.ViewPage_Clicked += page => shown = page;
                form.Show();

                form.PagesToViewGridView_CellContentClick(form.PagesToViewGridView, new DataGridViewCellEventArgs(3, 1));

                Assert.Equal(3, shown);
                Assert.Equal(new[] { 2, 4 }, pages.Select(p => p.ViewPageIndex));
                Assert.Equal(new object[] { 2, 4 }, form.PagesToViewGridView.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
            }
        }

        [Fact]
        public void RemoteSigners_TypedNamesAndEmailsReachTheFormSet()
        {
            var formSet = new FormSet(new FormSetModel());
            formSet.RemoteDocumetSigners.Add(new RemoteDocumentSigner("Customer") { SignerNumber = 2 });
            using (var form = new RemoteSignersForm { PackageFormSet = formSet })
            {
                form.Show();
                DataGridView grid = form.RemoteSignersDataGridView;
                foreach (var typed in new[] { ("FirstName", "Ann"), ("LastName", "Lee"), ("Email", "ann@example.com") })
                {
                    // Each cell is edited as a user would: made current, put into edit mode, typed
                    // into and committed. BeginEdit fails on a read-only cell, and the column name
                    // then labels the failed assertion.
                    grid.CurrentCell = grid.Rows[0].Cells[typed.Item1];
                    Assert.True(grid.BeginEdit(false), typed.Item1);
                    grid.EditingControl.Text = typed.Item2;
                    Assert.True(grid.EndEdit());
                }

                form.OKButton.PerformClick();

                RemoteDocumentSigner signer = formSet.RemoteDocumetSigners.Single();
                Assert.Equal(("Ann", "Lee", "ann@example.com"), (signer.FirstName, signer.LastName, signer.Email));
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
        }
    }
}

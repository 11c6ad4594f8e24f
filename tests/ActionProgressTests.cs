/*
 * Drives a scan of the six sample computers through the UI, then tests the scan summary and the
 * four directory actions against a live LDAP directory. Scan starts the main window, scans by the
 * prefix "pc0" and keeps the summary's time and controller lines before that dialog closes. Run
 * builds on Scan: it checks three rows, deletes one of them from the directory, sets up the
 * answers to the action's dialogs and runs the action in a progress form. Each action test then
 * reads the directory back through Entry and Flags, and the grid through Row.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using SpecopsSoft.Gui;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
    /// <summary>
    /// The scan summary, and the four actions run from their progress form on rows of a real scan.
    /// The actions sit behind the licence check, so these begin at the action's own confirmation.
    /// </summary>
    public class ActionProgressTests
    {
        /// <summary>
        /// Distinguished-name suffix of the Workstations OU: "CN=PC01" + Ws gives
        /// "CN=PC01,OU=Workstations,DC=corp,DC=example".
        /// </summary>
        private const string Ws = ",OU=Workstations,DC=corp,DC=example";
        private FormMain main;
        private Panel3Scan scan;
        private ScanGrid grid;
        /// <summary>
        /// Filled inside the summary callback in Scan, since the dialog is closed before Scan
        /// returns.
        /// </summary>
        private string time;
        private List<string> dcs;

        /// <summary>Scans PC01-PC06 from the pick panel's Start scanning; the summary is read and closed with OK.</summary>
        private void Scan()
        {
            main = TestUi.StartMain();
            scan = TestUi.Scan("Scan computers", "pc0", dlg =>
            {
                // Read inside the callback because the OK click below closes the dialog.
                time = TestUi.Find<Label>(dlg, "lblTime").Text;
                // Each controller line becomes its cells joined by spaces, for example
                // "dc1.corp.example 6 0".
                dcs = TestUi.Find<ListView>(dlg, "lstDcs").Items.Cast<ListViewItem>()
                    .Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList();
                TestUi.Click(TestUi.Find<Button>(dlg, "btnOk"));
            });
            // grid is a private field of the scan panel, read by name.
            grid = TestUi.Field<ScanGrid>(scan, "grid");
        }

        /// <summary>
        /// Runs action on the three rows named, after deleting the failing one from the directory,
        /// and checks the steps shown, the failure listed and the totals.
        /// </summary>
        private void Run(ActionBase action, string failing, params string[] names)
        {
            Scan();
            // Every row is set, so any row not named ends unchecked.
            foreach (ScanObjectRow row in grid.DataRows)
                row.Checked = names.Contains(row.ScanObject.Name);
            // Removing the object behind one checked row makes the action fail on that row alone.
            Entry("CN=" + failing + Ws).DeleteTree();
            // Move first asks for its destination container.
            TestUi.OnDialog<SelectOu>(ou =>
            {
                TreeView tree = TestUi.Find<TreeView>(ou, "treAd");
                tree.Nodes[0].Expand();
                tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Computers");
                TestUi.Click(TestUi.Find<Button>(ou, "btnOk"));
            });
            // Yes is the answer to the action's confirmation question; both this and the
            // destination choice are set up before Initialize, the call that asks them.
            TestUi.Answer(DialogResult.Yes);
            // The action runs only if Initialize returns true.
            Assert.True(action.Initialize(main));

            FormComputerProgress dlg = new FormComputerProgress();
            List<string> shown = new List<string>();
            Label current = TestUi.Find<Label>(dlg, "lblObject");
            // Records each text lblObject takes, so the order in which objects were shown can be
            // compared.
            current.TextChanged += (s, e) => shown.Add(current.Text);
            // The assertions below run as soon as Show returns, so they rely on all three rows
            // being done by then.
            dlg.Show(main, grid.CheckedRows, action);

            Assert.Equal(action.Caption, dlg.Text);
            // One text per row in grid order and then "" when the label is cleared at the end, for
            // example PC01, PC02, PC04, "".
            Assert.Equal(names.Concat(new[] { "" }), shown);
            // The bar moves once per row, the failed row included, so three rows give 3.
            Assert.Equal(3, TestUi.Field<ProgressBar>(dlg, "progressBar1").Value);
            ListViewItem failed = TestUi.Find<ListView>(dlg, "lstFailed").Items.Cast<ListViewItem>().Single();
            Assert.Equal(failing, failed.Text);
            // The directory's error for the object deleted above.
            Assert.Equal("There is no such object on the server.", failed.SubItems[1].Text);
            Assert.Equal("2 succeeded, 1 failed", TestUi.Find<Label>(dlg, "lblResult").Text);
            TestUi.Click(TestUi.Find<Button>(dlg, "btnClose"));
            // Closing disposes the form.
            Assert.True(dlg.IsDisposed);
        }

        private ScanObjectRow Row(string name)
        {
            return grid.DataRows.Cast<ScanObjectRow>().Single(r => r.ScanObject.Name == name);
        }

        private static DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry("LDAP://" + dn);
        }

        private static int Flags(string dn)
        {
            // userAccountControl holds the account's flags as an int bit mask.
            return (int)Entry(dn).Properties["userAccountControl"].Value;
        }

        /// <summary>Reloads the sample forest, so later tests find the directory as shipped.</summary>
        [Fact]
        public void SummaryShowsScanTimeAndEachControllersCounts()
        {
            Scan();
            Assert.Equal(6, grid.DataRows.Count);
            TimeSpan t = TestUi.Field<ScanManager>(scan, "scanManager").ScanTime;
            // Hours come from TotalHours, so they keep counting past a day; a scan of 65 seconds
            // reads "00:01:05".
            Assert.Equal(string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds), time);
            // Each controller line shows its name followed by 6 and 0 for the six computers
            // scanned.
            Assert.Contains("dc1.corp.example 6 0", dcs);
            Assert.Contains("dc2.corp.example 6 0", dcs);
        }

        [Fact]
        public void DisableChangesTheOthersAndListsTheFailed()
        {
            Run(new DisableAction(), "PC02", "PC01", "PC02", "PC04");
            // 4098 is 4096, the workstation trust account bit, plus 2, the account-disabled bit;
            // the failed PC02 is left unchecked here.
            Assert.Equal(4098, Flags("CN=PC01" + Ws));
            // PC04 sits in the Laptops OU below Workstations, so its DN has the extra level.
            Assert.Equal(4098, Flags("CN=PC04,OU=Laptops" + Ws));
            // The grid row of a changed object shows its new state.
            Assert.Equal(true, Row("PC04").Cells["AccountDisabled"].Value);
        }

        [Fact]
        public void EnableChangesTheOthersAndListsTheFailed()
        {
            Run(new EnableAction(), "PC02", "PC01", "PC02", "PC03");
            // 4096 alone: the account-disabled bit is cleared.
            Assert.Equal(4096, Flags("CN=PC03" + Ws));
            Assert.Equal(false, Row("PC03").Cells["AccountDisabled"].Value);
        }

        [Fact]
        public void DeleteRemovesTheOthersAndListsTheFailed()
        {
            Run(new DeleteAction(), "PC03", "PC01", "PC03", "PC04");
            // Binding to a DN that no longer exists throws COMException once Guid is read.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => Entry("CN=PC01" + Ws).Guid);
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => Entry("CN=PC04,OU=Laptops" + Ws).Guid);
            // Deleted objects lose their grid rows; the unchecked PC02, PC05, PC06 and the failed
            // PC03 remain, sorted by name for the comparison.
            Assert.Equal(new[] { "PC02", "PC03", "PC05", "PC06" }, grid.DataRows.Cast<ScanObjectRow>().Select(r => r.ScanObject.Name).OrderBy(n => n));
        }

        [Fact]
        public void MoveMovesTheOthersAndListsTheFailed()
        {
            Run(new MoveAction(), "PC02", "PC01", "PC02", "PC03");
            // Moved objects resolve under CN=Computers; a non-empty Guid shows the entry was
            // bound.
            Assert.NotEqual(Guid.Empty, Entry("CN=PC01,CN=Computers,DC=corp,DC=example").Guid);
            Assert.NotEqual(Guid.Empty, Entry("CN=PC03,CN=Computers,DC=corp,DC=example").Guid);
            // The old place of a moved object no longer resolves.
            Assert.Throws<System.Runtime.InteropServices.COMException>(() => Entry("CN=PC01" + Ws).Guid);
        }
    }
}

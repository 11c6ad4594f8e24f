/*
 * Runs whole scans against the sample directory through the UI and checks the values each result
 * row carries. Each test starts the main form with TestUi, picks objects on the pick panel, starts
 * the scan, and waits until the ScanSummaryDialog that ends it has been closed by the registered
 * handler. Read then indexes the grid's rows by object name into the rows field, which V reads
 * cell by cell. The rows field holds only the last Read, so each new scan needs a new Read.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using SpecopsSoft.Gui;
using Xceed.SmartUI.Controls.ToolBar;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
    /// <summary>The values a scan shows for the sample forest's computers and users.</summary>
    public class ScanValuesTests
    {
        /// <summary>
        /// The form of the running test, set by each test through TestUi.StartMain, which disposes
        /// the previous one.
        /// </summary>
        private FormMain main;
        /// <summary>
        /// Grid rows of the last Read, keyed by ScanObject.Name; they go stale after a rescan until
        /// Read runs again.
        /// </summary>
        private Dictionary<string, ScanObjectRow> rows;

        /// <summary>
        /// Gets a cell value by object name and column name; a name not in the last scan throws
        /// KeyNotFoundException from the dictionary rather than returning null.
        /// </summary>
        private object V(string name, string field)
        {
            return rows[name].Cells[field].Value;
        }

        private void Read(Panel3Scan scan)
        {
            // The grid is a non-public field reached by reflection; ToDictionary throws if two
            // rows share a name, so object names must be unique within one scan.
            rows = TestUi.Field<ScanGrid>(scan, "grid").DataRows.Cast<ScanObjectRow>().ToDictionary(r => r.ScanObject.Name);
        }

        /// <summary>
        /// From the pick panel (after pick has filled it) goes Next to the properties panel, ticks
        /// the named columns there, and starts scanning; returns once the summary is closed.
        /// </summary>
        private void ScanWith(Action<Panel2Pick> pick, params string[] tick)
        {
            // The pick panel is the one the menu click showed, so the test must open Scan
            // computers or Scan users before calling this.
            Panel2Pick pickPanel = TestUi.Field<Panel2Pick>(main, "_pnlPick");
            pick(pickPanel);
            TestUi.Click(TestUi.Find<ImageLink>(pickPanel, "lnkNext"));
            Panel8Properties props = TestUi.Find<Panel8Properties>(main);
            // Both the directory list and the client list are searched, so a tick name may belong
            // to either; names found in neither are passed over without an error.
            foreach (CheckedListBox box in new[] { "chkBoxAD", "chkBoxClient" }.Select(n => TestUi.Find<CheckedListBox>(props, n)))
                for (int i = 0; i < box.Items.Count; i++)
                    if (tick.Contains(((ScanProperty)box.Items[i]).Name))
                        box.SetItemChecked(i, true);
            // The handler is registered before the scan click, because the summary may open as
            // soon as the scan ends and TestUi's timer handles only dialog types it already knows.
            bool done = false;
            TestUi.OnDialog<ScanSummaryDialog>(dlg => { dlg.Close(); done = true; });
            TestUi.Click(TestUi.Find<ImageLink>(props, "mainLinkScan2"));
            // Fails with TimeoutException after TestUi's default 30 seconds if the summary never
            // opens.
            TestUi.WaitUntil(() => done);
            // The results are read from _pnlScan, the panel the scan fills, not from the
            // properties panel.
            Read(TestUi.Field<Panel3Scan>(main, "_pnlScan"));
        }

        /// <summary>
        /// Scan times and the test's own UtcNow are taken at different moments, so 30 minutes
        /// either side is allowed; an expected time 2 hours ago accepts anything from 2.5 to 1.5
        /// hours ago.
        /// </summary>
        private static void AssertNear(DateTime expected, object actual)
        {
            Assert.InRange((DateTime)actual, expected.AddMinutes(-30), expected.AddMinutes(30));
        }

        [Fact]
        public void WorkstationsShowDirectoryControllerNetworkAndMsmqValues()
        {
            main = TestUi.StartMain();
            // dc2 holds a logonCount for PC04 that is no number.
            DirectoryEntry pc04 = new DirectoryEntry("LDAP://CN=PC04,OU=Laptops,OU=Workstations,DC=corp,DC=example");
            pc04.Properties["logonCount.dc2"].Value = "unreadable";
            // Committed before the scan menu is opened, so the scan reads the bad value.
            pc04.CommitChanges();
            TestUi.Menu("Scan computers");
            ScanWith(pick =>
            {
                TreeView tree = TestUi.Find<TreeView>(pick, "treAd");
                tree.Nodes[0].Expand();
                // With sub-containers ticked, btnAddAd on Workstations also takes PC04 from the
                // nested Laptops container, which is why PC04's OU reads "Workstations, Laptops".
                tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Workstations");
                TestUi.Pump();
                Assert.True(TestUi.Find<CheckBox>(pick, "chkSubContainers").Checked);
                TestUi.Click(TestUi.Find<Button>(pick, "btnAddAd"));
            }, "MSMQInstalled", "SpecOpsInstalled");

            // Sorted so the check does not depend on the grid's row order.
            Assert.Equal(new[] { "PC01", "PC02", "PC03", "PC04", "PC05" }, rows.Keys.OrderBy(n => n));
            Assert.Equal("corp.example, Workstations", V("PC01", "OU"));
            Assert.Equal("corp.example, Workstations, Laptops", V("PC04", "OU"));
            Assert.Equal("Windows 7 Professional", V("PC02", "OsVersion"));
            Assert.Equal("Service Pack 1", V("PC02", "OsSP"));
            Assert.Equal("Front desk", V("PC01", "Description"));
            AssertNear(DateTime.UtcNow.AddDays(-400), V("PC01", "CreatedTime"));
            Assert.Equal(true, V("PC03", "AccountDisabled"));
            Assert.Equal(false, V("PC01", "AccountDisabled"));

            // The newer of the controllers' lastLogon and the sum of their logonCount.
            AssertNear(DateTime.UtcNow.AddHours(-2), V("PC01", "LastLogon"));
            Assert.Equal("dc1.corp.example", V("PC01", "LastLogonServer"));
            Assert.Equal(165, V("PC01", "LogonCount"));
            AssertNear(DateTime.UtcNow.AddDays(-35), V("PC02", "LastLogon"));
            Assert.Equal("dc2.corp.example", V("PC02", "LastLogonServer"));
            Assert.Equal(18, V("PC02", "LogonCount"));
            // Only the sum fails there; the newer lastLogon and its controller still show.
            Assert.StartsWith("DC Error dc2.corp.example", (string)V("PC04", "State"));
            AssertNear(DateTime.UtcNow.AddDays(-5), V("PC04", "LastLogon"));
            Assert.Equal("dc1.corp.example", V("PC04", "LastLogonServer"));

            Assert.Contains("127.0.0.1", (string)V("PC01", "DNSIPAdresses"));
            // Only the form of the ping time is fixed: digits followed by " ms".
            Assert.Matches(@"^\d+ ms$", (string)V("PC01", "Ping"));
            Assert.Equal("Done", V("PC01", "State"));
            // Unlicensed, only the first tenth of the objects shows its IP address.
            foreach (string pc in new[] { "PC02", "PC03", "PC04", "PC05" })
            {
                Assert.Equal("(Hidden in trial)", V(pc, "DNSIPAdresses"));
                Assert.Equal("Not in DNS", V(pc, "Ping"));
            }

            // The values line up with the names sorted PC01 to PC05: PC02 and PC04 report MSMQ,
            // and only PC02 reports SpecOps.
            Assert.Equal(new object[] { false, true, false, true, false }, rows.Keys.OrderBy(n => n).Select(n => V(n, "MSMQInstalled")));
            Assert.Equal(new object[] { false, true, false, false, false }, rows.Keys.OrderBy(n => n).Select(n => V(n, "SpecOpsInstalled")));
        }

        [Fact]
        public void UsersShowAdminRiskGroupsLockoutAndPasswordState()
        {
            main = TestUi.StartMain();
            TestUi.Menu("Scan users");
            ScanWith(pick =>
            {
                // Gus Gold of the second domain, through the domain box, then all users of the first.
                ComboBox domains = TestUi.Find<ComboBox>(pick, "cboDomain");
                // The selection is saved so the domain box can be put back after Gus Gold is added
                // from emea.corp.example.
                object first = domains.SelectedItem;
                domains.SelectedItem = domains.Items.Cast<AdjDomain>().Single(d => d.Name == "emea.corp.example");
                TestUi.Pick("gus");
                domains.SelectedItem = first;
                // An empty prefix adds every user of the selected domain.
                TestUi.Pick("");
            });
            // Each group is followed by a comma and a space, so even a single group ends with one.
            Assert.Equal(@"EMEA\Domain Users, ", V("Gus Gold", "Groups"));
            Assert.Equal(true, V("Ann Lee", "IsAdmin"));
            Assert.Equal(false, V("Frank Falk", "IsAdmin"));
            // 50 admin + 30 never expires + 180 of 365 days' 20.
            Assert.Equal(89, V("Ann Lee", "SecurityRiskWeight"));
            Assert.Contains(@"CORP\Domain Admins", (string)V("Ann Lee", "Groups"));
            Assert.Contains(@"CORP\IT Staff", (string)V("Ann Lee", "Groups"));
            Assert.Equal(true, V("Ann Lee", "PasswordNeverExpires"));
            Assert.Equal(true, V("Carl Cruz", "AccountLockedOut"));
            Assert.Equal(false, V("Dora Dahl", "AccountLockedOut"));
            Assert.Equal(true, V("Dora Dahl", "PasswordExpired"));
            Assert.Equal(false, V("Carl Cruz", "PasswordExpired"));
            Assert.Equal(true, V("Eve Ek", "PasswordMustBeChanged"));
            Assert.Equal(false, V("Dora Dahl", "PasswordMustBeChanged"));
            Assert.Equal(true, V("Bob Berg", "AccountDisabled"));
        }

        [Fact]
        public void DisablingFromTheProgressFormShowsInTheNextScan()
        {
            main = TestUi.StartMain();
            // Scan picks by name prefix and waits for the summary, leaving PC05 as the only row.
            Panel3Scan scan = TestUi.Scan("Scan computers", "pc05");
            Read(scan);
            Assert.Equal(false, V("PC05", "AccountDisabled"));
            Assert.Equal("Not in DNS", V("PC05", "DNSIPAdresses"));
            DisableAction action = new DisableAction();
            // Queued before Initialize, because a message box with no queued answer gets its first
            // button pressed.
            TestUi.Answer(DialogResult.Yes);
            Assert.True(action.Initialize(main));
            FormComputerProgress progress = new FormComputerProgress();
            // The progress form is given every row of the scan, here PC05 alone.
            progress.Show(main, rows.Values.ToList(), action);
            TestUi.Click(TestUi.Find<Button>(progress, "btnClose"));

            // The action sets the cell itself; clearing it shows that the rescan reads it back.
            rows["PC05"].Cells["AccountDisabled"].Value = null;
            bool done = false;
            TestUi.OnDialog<ScanSummaryDialog>(dlg => { dlg.Close(); done = true; });
            // toolScan rescans the list already on the scan panel without going back to the pick
            // panel.
            TestUi.Field<Tool>(scan, "toolScan").PerformClick();
            TestUi.WaitUntil(() => done);
            Read(scan);
            Assert.Equal(true, V("PC05", "AccountDisabled"));
            // The directory entry itself is read, so the change must have reached the directory
            // and not only the grid.
            Assert.Equal(4098, new DirectoryEntry("LDAP://CN=PC05,OU=Laptops,OU=Workstations,DC=corp,DC=example").Properties["userAccountControl"].Value);

            // Deleting the only row leaves the list empty; scanning it completes at once.
            DeleteAction delete = new DeleteAction();
            TestUi.Answer(DialogResult.Yes);
            Assert.True(delete.Initialize(main));
            progress = new FormComputerProgress();
            progress.Show(main, rows.Values.ToList(), delete);
            TestUi.Click(TestUi.Find<Button>(progress, "btnClose"));
            done = false;
            TestUi.OnDialog<ScanSummaryDialog>(dlg => { dlg.Close(); done = true; });
            TestUi.Field<Tool>(scan, "toolScan").PerformClick();
            TestUi.WaitUntil(() => done);
            // After the empty scan the panel is idle and toolScan's text is back to its start
            // label, where & marks the mnemonic letter.
            Assert.False(scan.IsScanning);
            Assert.Equal("Start &Scanning", TestUi.Field<Tool>(scan, "toolScan").Text);
        }

        [Fact]
        public void HeartbeatColumnReadsTheInventoryServerSetInSettings()
        {
            main = TestUi.StartMain();
            try
            {
                TestUi.Menu("Settings");
                // With the inventory server set, the heartbeat column is filled from it for each
                // picked computer.
                TestUi.Find<TextBox>(main, "txtInventoryServer").Text = "localhost";
                TestUi.Click(TestUi.Find<Button>(main, "btnApply"));
                TestUi.Menu("Scan computers");
                ScanWith(pick => TestUi.Pick("pc0"), "InventoryLastHeartBeat");
                Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), V("PC01", "InventoryLastHeartBeat"));
                // DateTime.MinValue stands for no heartbeat and still leaves State at Done rather
                // than an error.
                Assert.Equal(DateTime.MinValue, V("PC02", "InventoryLastHeartBeat"));
                Assert.Equal("Done", V("PC02", "State"));
                // A row whose LastHeartBeat is NULL reads as no heartbeat too.
                Assert.Equal(DateTime.MinValue, V("PC05", "InventoryLastHeartBeat"));
                Assert.Equal("Done", V("PC05", "State"));

                TestUi.Menu("Settings");
                TestUi.Find<TextBox>(main, "txtInventoryServer").Text = "";
                TestUi.Click(TestUi.Find<Button>(main, "btnApply"));
                bool done = false;
                TestUi.OnDialog<ScanSummaryDialog>(dlg => { dlg.Close(); done = true; });
                TestUi.Menu("Scan computers");
                // lnkStart starts the scan from the pick panel directly, skipping the properties
                // panel.
                TestUi.Click(TestUi.Find<ImageLink>(TestUi.Field<Panel2Pick>(main, "_pnlPick"), "lnkStart"));
                TestUi.WaitUntil(() => done);
                Read(TestUi.Field<Panel3Scan>(main, "_pnlScan"));
                Assert.Equal(6, rows.Count);
                // With the server name empty, every row's State carries the same message instead
                // of a heartbeat.
                Assert.All(rows.Values, r => Assert.Equal(
                    "Specops Inventory Heartbeat: No Specops Inventory server name set. Set this in settings", r.Cells["State"].Value));
            }
            finally
            {
                // SettingsManager is static, so the server name is cleared even when an assertion
                // fails, keeping it out of later tests.
                SettingsManager.SpecopsInventoryDatabaseServerName = "";
            }
        }
    }
}

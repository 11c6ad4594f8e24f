/*
 * Checks the registration, settings, options and domain-controller panels through the UI, and what
 * they leave in the current user's registry under Program.ADJRegistryRoot. Each test starts the
 * main form and opens a panel from the left menu, and Get finds controls inside whichever panel is
 * selected at that moment. Stored reads a value back from the registry, and StartMain(false)
 * restarts without wiping it, so a test can check that applied values survive. Tests that change
 * settings restore them in finally blocks, since SettingsManager and the registry outlive a single
 * test.
 */
using System.Linq;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Microsoft.Win32;
using SpecopsSoft.Gui;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
    public class SettingsPanelsTests
    {
        private FormMain main;

        /// <summary>
        /// Searches only the panel in _selectedPanel, so it must be called after the menu click
        /// that shows that panel.
        /// </summary>
        private T Get<T>(string name) where T : Control
        {
            return TestUi.Find<T>(TestUi.Field<ChildPanel>(main, "_selectedPanel"), name);
        }

        /// <summary>
        /// Returns null both when the key does not exist and when the value is missing, so either
        /// case reads as nothing stored.
        /// </summary>
        private static object Stored(string path, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
                return key == null ? null : key.GetValue(name);
        }

        private void Register(string licensee, string key)
        {
            main = TestUi.StartMain();
            TestUi.Menu("Register");
            Get<TextBox>("txtLicensee").Text = licensee;
            Get<TextBox>("txtKey").Text = key;
            // OK is queued for the message box the register click raises; its text lands in
            // TestUi.Messages.
            TestUi.Answer(DialogResult.OK);
            TestUi.Click(Get<Button>("btnRegister"));
        }

        [Fact]
        public void RegisterWithAnEmptyKeyIsRefused()
        {
            Register("Test Licensee", "");
            Assert.Equal(new[] { "Please enter the licensee and the license key." }, TestUi.Messages);
            Assert.Null(Stored(Program.ADJRegistryRoot, "Licensee"));
            Assert.Null(Stored(Program.ADJRegistryRoot, "License Key"));
        }

        [Fact]
        public void RegisterWithAWrongKeySaysNotValidAndStaysUnregistered()
        {
            // A key in the expected shape but not valid: the panel still reads Unregistered
            // version and the main form keeps its Unregistered label.
            Register("Test Licensee", "AAAA-BBBB-CCCC-DDDD-EEEE-FF");
            Assert.Equal(new[] { "The license key is not valid." }, TestUi.Messages);
            Assert.Equal("Unregistered version", Get<Label>("lblRegistered").Text);
            Assert.True(TestUi.Find<Label>(main, "lblUnregistered").Visible);
            Assert.Equal("Unregistered", TestUi.Find<Label>(main, "lblUnregistered").Text);
            Assert.Null(Stored(Program.ADJRegistryRoot, "License Key"));
        }

        [Fact]
        public void SettingsAreKeptAfterApplyAndARestart()
        {
            main = TestUi.StartMain();
            try
            {
                TestUi.Menu("Settings");
                Assert.Equal(Program.TraceFile, Get<Label>("lblTraceFile").Text);
                Get<NumericUpDown>("numThreadCount").Value = 7;
                Get<CheckBox>("chkLogging").Checked = true;
                Get<TextBox>("txtInventoryServer").Text = "inventory.example";
                TestUi.Click(Get<Button>("btnApply"));
                // Apply goes disabled once nothing is left unapplied.
                Assert.False(Get<Button>("btnApply").Enabled);

                // false keeps the registry, so the restarted form must read the values back from
                // it.
                main = TestUi.StartMain(false);
                TestUi.Menu("Settings");
                Assert.Equal(7, Get<NumericUpDown>("numThreadCount").Value);
                Assert.True(Get<CheckBox>("chkLogging").Checked);
                Assert.Equal("inventory.example", Get<TextBox>("txtInventoryServer").Text);
                Assert.Equal(7, Stored(Program.ADJRegistryRoot, "ThreadCount"));
                // ThreadCount is stored as a number, Logging as the string "1".
                Assert.Equal("1", Stored(Program.ADJRegistryRoot, "Logging"));
                Assert.Equal("inventory.example", Stored(Program.ADJRegistryRoot, "SpecopsInventoryDatabaseServerName"));
                Assert.Empty(TestUi.Messages);
            }
            finally
            {
                SettingsManager.ThreadCount = 50;
                SettingsManager.Logging = false;
                SettingsManager.SpecopsInventoryDatabaseServerName = "";
            }
        }

        [Fact]
        public void LeavingWithUnappliedChangesAsksCancelStaysNoDrops()
        {
            main = TestUi.StartMain();
            TestUi.Menu("Settings");
            int before = SettingsManager.ThreadCount;
            Get<NumericUpDown>("numThreadCount").Value = before + 1;
            // Cancel answers the prompt about changed options, so the Options panel stays shown.
            TestUi.Answer(DialogResult.Cancel);
            TestUi.Menu("About");
            Assert.StartsWith("The options on this page have been changed.", TestUi.Messages.Single());
            Assert.True(TestUi.Find<Panel6Options>(main).Visible);
            // No leaves without applying: the About panel shows and ThreadCount keeps its old
            // value.
            TestUi.Answer(DialogResult.No);
            TestUi.Menu("About");
            Assert.True(TestUi.Find<Panel4About>(main).Visible);
            Assert.Equal(before, SettingsManager.ThreadCount);
        }

        private TreeNode Dc(string name)
        {
            TestUi.Menu("DomainControllers");
            // Single throws when no node, or more than one, under the first root carries that
            // text.
            return Get<TreeView>("treeDcs").Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == name);
        }

        [Fact]
        public void UntickedControllerIsSavedAndLeftOutOfTheNextScan()
        {
            main = TestUi.StartMain();
            TreeNode dc2 = Dc("dc2.corp.example");
            try
            {
                dc2.Checked = false;
                TestUi.Click(Get<Button>("btnApply"));
                // Each controller of corp.example is stored under its own name, as 0 when unticked
                // and 1 when ticked.
                Assert.Equal(0, Stored(Program.ADJRegistryRoot + "\\Domains\\corp.example", "dc2.corp.example"));
                Assert.Equal(1, Stored(Program.ADJRegistryRoot + "\\Domains\\corp.example", "dc1.corp.example"));

                TestUi.Menu("Scan computers");
                // The computer DC2 is scanned with dc2 unticked, so its last logon server and its
                // 455 logons come from dc1 alone.
                ScanByName("DC2");
                Panel3Scan scan = TestUi.Field<Panel3Scan>(main, "_pnlScan");
                // Waits on IsScanning instead of on a summary dialog.
                TestUi.WaitUntil(() => !scan.IsScanning);
                ScanObjectRow row = TestUi.Field<ScanGrid>(scan, "grid").DataRows.Cast<ScanObjectRow>().Single();
                Assert.Equal("dc1.corp.example", row.Cells["LastLogonServer"].Value);
                Assert.Equal(455, row.Cells["LogonCount"].Value);
            }
            finally
            {
                // Yes is queued for a message box the restore may raise; the controller is ticked
                // again even when the test fails.
                TestUi.Answer(DialogResult.Yes);
                Dc("dc2.corp.example").Checked = true;
                TestUi.Click(Get<Button>("btnApply"));
            }
        }

        /// <summary>
        /// Starts scanning straight from the pick panel, skipping the properties panel.
        /// </summary>
        private void ScanByName(string name)
        {
            Panel2Pick pick = TestUi.Pick(name);
            TestUi.Click(TestUi.Find<ImageLink>(pick, "lnkStart"));
        }
    }
}

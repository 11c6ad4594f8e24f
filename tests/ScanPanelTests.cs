/*
 * Exercises the scan panel after a scan by calling the grid's protected mouse and key handlers
 * through reflection and clicking toolbar tools. Scan runs a computer scan for "pc0" and keeps the
 * panel and its private grid; StartSlowScan instead sets one worker thread and starts the scan
 * without pumping, so a test can act while the scan runs. Clicks are placed by the grid geometry
 * in the class summary, at a row's middle: y = 20 + 18 * 2 + 9 = 65 for data row 2. Column returns
 * one field's values as strings in grid order. ThreadCount is a shared static, so the slow-scan
 * tests restore it in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using SpecopsSoft.Gui;
using Xceed.Grid;
using Xceed.SmartUI.Controls.ToolBar;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
    /// <summary>
    /// The scan panel as a user drives it after scanning PC01-PC06 (unregistered, so only the first
    /// is named): the grid's mouse and keys, the toolbar, stopping, leaving, export and trial hiding.
    /// Grid geometry: header row y 0-19, data row k at y 20 + 18k; Check x 0-19, Icon 20-39, Name 40-139.
    /// </summary>
    public class ScanPanelTests
    {
        /// <summary>
        /// The text trial mode shows in place of a hidden value.
        /// </summary>
        private const string Hidden = "(Hidden in trial)";
        private Panel3Scan panel;
        private ScanGrid grid;

        private void Scan()
        {
            TestUi.StartMain();
            panel = TestUi.Scan("Scan computers", "pc0");
            grid = TestUi.Field<ScanGrid>(panel, "grid");
        }

        private T Tool<T>(string name)
        {
            // Reads a private field of the panel by name; used for tools and also for its context
            // menu and save dialog.
            return TestUi.Field<T>(panel, name);
        }

        private void Mouse(string method, MouseButtons button, int x, int y)
        {
            // The handlers are protected on Control, so reflection calls them on the grid
            // directly, with a click count of 1 and a wheel delta of 0.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
            // Pumps after each event so the grid's posted work runs before the next step.
            TestUi.Pump(20);
        }

        private void LeftClick(int x, int y)
        {
            Mouse("OnMouseDown", MouseButtons.Left, x, y);
            // A left click is a down and then an up at the same point.
            Mouse("OnMouseUp", MouseButtons.Left, x, y);
        }

        private void Key(Keys keys)
        {
            // No pump follows a key; the grid's state is read straight after.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new KeyEventArgs(keys) });
        }

        private string[] Column(string field)
        {
            // Convert.ToString turns null into "", so empty cells compare as "".
            return grid.DataRows.Select(r => Convert.ToString(r.Cells[field].Value)).ToArray();
        }

        [Fact]
        public void ScanFillsOneRowPerObjectWithTitlesAndStateIcons()
        {
            Scan();
            Row header = grid.FixedHeaderRows[0];
            // In visible order, Check and Icon have no title, then come Name, State, Ping and OU.
            Assert.Equal(new[] { "", "", "Name", "State", "Ping", "OU" },
                header.Cells.OrderBy(c => c.ParentColumn.VisibleIndex).Take(6).Select(c => c.ParentColumn.Title));
            Assert.Equal(new[] { "PC01", "PC02", "PC03", "PC04", "PC05", "PC06" }, grid.DataRows.Select(r => ((ScanObjectRow)r).ScanObject.Name));
            Assert.All(Column("State"), s => Assert.Equal("Done", s));
            // Each row's Icon cell shows a state image.
            Assert.All(grid.DataRows, r => Assert.NotNull(r.Cells["Icon"].BackgroundImage));
            // With the scan done the tool offers a new scan, while Actions and Export stay off
            // until a row is checked.
            Assert.Equal("Start &Scanning", Tool<Tool>("toolScan").Text);
            Assert.True(Tool<Tool>("toolScan").Enabled);
            Assert.False(Tool<MenuTool>("toolActions").Enabled);
            Assert.False(Tool<Tool>("toolExport").Enabled);
        }

        [Fact]
        public void HeaderClickSortsAndASecondClickReverses()
        {
            Scan();
            // (60, 10) lies in the header row over Name, whose x range is 40-139.
            LeftClick(60, 10);
            // The first click sorts ascending, and the five hidden names sort before "PC01".
            Assert.Equal(new[] { Hidden, Hidden, Hidden, Hidden, Hidden, "PC01" }, Column("Name"));
            LeftClick(60, 10);
            // A second click on the same header reverses the order.
            Assert.Equal("PC01", Column("Name")[0]);
        }

        [Fact]
        public void CheckClicksSpaceAndCtrlAToggleRowsAndGreyTheToolbar()
        {
            Scan();
            Label selection = TestUi.Find<Label>(panel, "lblSelection");
            // x 10 hits the check column; y 65 is the middle of data row 2, the third row.
            LeftClick(10, 20 + 18 * 2 + 9);
            Assert.Equal(new[] { 2 }, grid.CheckedRows.Select(r => r.Index));
            // The label reads checked rows over all rows.
            Assert.Equal("1/6", selection.Text);
            Assert.True(Tool<MenuTool>("toolActions").Enabled);
            Assert.True(Tool<Tool>("toolExport").Enabled);

            // Ctrl+A selects all six rows, which is not the same as checking them.
            Key(Keys.Control | Keys.A);
            Assert.Equal(6, grid.SelectedRows.Count());
            // Clicking one check box while all six are selected checks every selected row, giving
            // 6/6.
            LeftClick(10, 20 + 9);
            Assert.Equal("6/6", selection.Text);
            // Space toggles the checks of the selected rows, here clearing all six.
            Key(Keys.Space);
            Assert.Empty(grid.CheckedRows);
            Assert.Equal("0/6", selection.Text);
            Assert.False(Tool<MenuTool>("toolActions").Enabled);
            // With no row checked, Actions and Export turn off again.
            Assert.False(Tool<Tool>("toolExport").Enabled);
        }

        [Fact]
        public void RightClickOpensTheActionMenuWhichNeedsARegisteredVersion()
        {
            Scan();
            bool again = false;
            TestUi.OnDialog<ScanSummaryDialog>(d => { again = true; d.Close(); });
            // PerformClick goes through the ToolStrip click path, so the tool's Click event runs;
            // the test then waits for this scan's summary.
            Tool<Tool>("toolScan").PerformClick(); // a second scan sets the columns up again
            TestUi.WaitUntil(() => again);
            ContextMenu menu = Tool<ContextMenu>("mnuMain");
            int popups = 0;
            // The menu's loop runs until its window hides, which a user's click elsewhere would do.
            menu.Popup += (s, e) => { popups++; grid.BeginInvoke(new Action(() => TestUi.Field<Control>(menu, "Wnd").Hide())); };
            // Right button up over row 0's Name cell opens the menu.
            Mouse("OnMouseUp", MouseButtons.Right, 60, 20 + 9);
            Assert.Equal(1, popups);
            Assert.Equal(new[] { "Disable selected", "Enable selected", "Delete selected", "Move selected" }, menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
            // The first item, Disable selected, only shows a message in the unregistered version.
            menu.MenuItems[0].PerformClick();
            TestUi.Pump();
            Assert.Equal("This feature is not available in the unregistered version.", TestUi.Messages.Last());
        }

        [Fact]
        public void ScrollingSidewaysKeepsCheckIconAndNameInView()
        {
            Scan();
            Column check = grid.Columns[0], icon = grid.Columns[1], name = grid.Columns[2];
            // Setting the grid's private horizontal bar to 3 scrolls three columns sideways.
            TestUi.Field<HScrollBar>(grid, "hbar").Value = 3;
            TestUi.Pump();
            Assert.Same(check, grid.FirstVisibleColumn);
            // Check, Icon and Name stay at the left of the view and take visible indexes 3, 4 and
            // 5, with Check still first on screen.
            Assert.Equal(new[] { 3, 4, 5 }, new[] { check.VisibleIndex, icon.VisibleIndex, name.VisibleIndex });
        }

        /// <summary>Starts scanning PC01-PC06 one at a time and returns before the first worker reports.</summary>
        private void StartSlowScan(Action onSummary)
        {
            FormMain main = TestUi.StartMain();
            // One worker, so the six computers are scanned one after another.
            SettingsManager.ThreadCount = 1;
            TestUi.Menu("Scan computers");
            Panel2Pick pick = TestUi.Pick("pc0");
            // Set up before the scan starts, so the summary is caught whenever the scan ends.
            TestUi.OnDialog<ScanSummaryDialog>(dlg => { onSummary(); dlg.Close(); });
            // OnClick is called directly rather than through TestUi.Click, with no pump after it,
            // so the panel can still be scanning on return as asserted below.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(TestUi.Find<ImageLink>(pick, "lnkStart"), new object[] { EventArgs.Empty });
            panel = TestUi.Field<Panel3Scan>(main, "_pnlScan");
            grid = TestUi.Field<ScanGrid>(panel, "grid");
            Assert.True(panel.IsScanning);
        }

        [Fact]
        public void StopAbortsTheScanAndLeavingAsksFirst()
        {
            // The static thread count is saved so finally can restore it for other tests.
            int threads = SettingsManager.ThreadCount;
            try
            {
                bool summary = false;
                StartSlowScan(() => summary = true);
                Tool scan = Tool<Tool>("toolScan");
                // While a scan runs the tool offers to stop it.
                Assert.Equal("Stop &Scanning", scan.Text);
                // Waits up to five seconds for the first row to get its worker thread, so there is
                // a scan in progress to abort.
                SpinWait.SpinUntil(() => ((ScanObjectRow)grid.DataRows[0]).WorkerThread != null, 5000);
                scan.PerformClick();
                // Until the abort is over the tool reads Aborting... and cannot be clicked again.
                Assert.Equal("Aborting...", scan.Text);
                Assert.False(scan.Enabled);
                TestUi.WaitUntil(() => summary);
                Assert.Equal("Aborted", Column("State")[0]);
                // Rows not yet reached keep an empty state, which Column maps from null to "".
                Assert.All(Column("State").Skip(1), s => Assert.Equal("", s));
                Assert.True(scan.Enabled);
                // No answers the discard question that leaving a finished scan asks, so the panel
                // stays shown.
                TestUi.Answer(DialogResult.No);
                TestUi.Menu("Welcome");
                Assert.Equal("The current scan result will now be discarded. Are you sure that you wish to continue?", TestUi.Messages.Last());
                Assert.True(panel.Visible);
            }
            finally
            {
                SettingsManager.ThreadCount = threads;
            }
        }

        [Fact]
        public void LeavingWhileScanningIsRefused()
        {
            int threads = SettingsManager.ThreadCount;
            try
            {
                bool summary = false;
                StartSlowScan(() => summary = true);
                TestUi.Menu("Welcome");
                // While scanning, leaving is refused with a message and no question.
                Assert.Equal("Please stop the current scanning operation before moving on.", TestUi.Messages.Single());
                Assert.True(panel.Visible);
                // Waits for the scan to finish so no worker outlives the test.
                TestUi.WaitUntil(() => summary);
            }
            finally
            {
                SettingsManager.ThreadCount = threads;
            }
        }

        [Fact]
        public void ExportWritesTheCheckedRowsAsQuotedTabSeparatedFields()
        {
            Scan();
            // A unique name in the temp folder, so runs do not collide.
            string file = Path.Combine(Path.GetTempPath(), "adj-export-" + Guid.NewGuid() + ".txt");
            LeftClick(10, 20 + 9);
            // Checks rows 0 and 4, PC01 and PC05.
            LeftClick(10, 20 + 18 * 4 + 9);
            SaveFileDialog save = Tool<SaveFileDialog>("dlgSave");
            Action<Form> accept = form =>
            {
                // The save dialog's private form and controls, reached by field name.
                TestUi.Field<ComboBox>(save, "fileNameComboBox").Text = file;
                TestUi.Click(TestUi.Field<Button>(save, "openSaveButton"));
            };
            // The dialog's form type is only known at run time, so OnDialog's generic form is
            // built for it through reflection.
            Type formType = TestUi.Field<Form>(save, "form").GetType();
            typeof(TestUi).GetMethod("OnDialog").MakeGenericMethod(formType).Invoke(null, new object[] { accept });
            Tool<Tool>("toolExport").PerformClick();
            try
            {
                string[] lines = File.ReadAllLines(file);
                // A header line plus one line per checked row.
                Assert.Equal(3, lines.Length);
                Assert.Equal("\"Name\"\t\"State\"\t\"Ping\"\t\"OU\"\t\"Logons\"\t\"IP address\"\t\"Last logon\"\t\"Last DC\"\t"
                    + "\"Disabled\"\t\"Created\"\t\"Description\"\t\"Operating System\"\t\"Service Pack\"", lines[0]);
                // Fields are quoted and separated by tabs; Ping ends in " ms" and OU joins domain
                // and container with ", ".
                Assert.Matches("^\"PC01\"\t\"Done\"\t\"\\d+ ms\"\t\"corp.example, Workstations\"\t\"165\"\t\"127.0.0.1\"\t", lines[1]);
                string[] pc05 = lines[2].Split('\t');
                // Thirteen fields, as in the header.
                Assert.Equal(13, pc05.Length);
                // Zero logons, no last logon and not disabled export empty.
                Assert.Equal(new[] { "\"(Hidden in trial)\"", "\"Done\"", "\"\"", "\"\"", "\"\"" },
                    new[] { pc05[0], pc05[1], pc05[4], pc05[6], pc05[8] });
            }
            finally
            {
                File.Delete(file);
            }

            // To a folder that takes no new files: the error is shown and the cursor comes back.
            file = "/proc/adj-export.txt";
            typeof(TestUi).GetMethod("OnDialog").MakeGenericMethod(formType).Invoke(null, new object[] { accept });
            Tool<Tool>("toolExport").PerformClick();
            // The error message names the file.
            Assert.Contains(file, TestUi.Messages.Last());
            // The cursor is Default again after the failure.
            Assert.Equal(Cursors.Default, panel.Cursor);
        }

        [Fact]
        public void TrialHidesNamesPastTheFirstTenthAndTheirIpAddresses()
        {
            Scan();
            // With six rows only the first keeps its name.
            Assert.Equal(new[] { "PC01", Hidden, Hidden, Hidden, Hidden, Hidden }, Column("Name"));
            string[] ip = Column("DNSIPAdresses");
            Assert.NotEqual(Hidden, ip[0]);
            // Hidden rows also hide their IP addresses.
            Assert.All(ip.Skip(1), s => Assert.Equal(Hidden, s));
        }
    }
}

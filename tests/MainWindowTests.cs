/*
 * Checks the main window as a user reaches it: menu commands, welcome links, About, the banner's
 * theme toggle, tracing at start, the update check and the settings saved on close. Each test
 * starts the main window through TestUi and drives it by menu names and clicks, reading results
 * from controls found by name, from the message texts TestUi records, from Program state and from
 * the current user's registry. Protected handlers are reached through Invoke, which calls them by
 * reflection and then pumps messages. The update and trace tests put the version document and the
 * tracer switch back before they end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Microsoft.Win32;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
    /// <summary>The main window's menu, theme, tracing, update check, About, window state and column choice.</summary>
    public class MainWindowTests
    {
        /// <summary>
        /// The lookup runs on the runtime type, so protected handlers such as OnDoubleClick
        /// inherited from Control are found; a name that matches nothing leaves GetMethod null and
        /// the call throws.
        /// </summary>
        private static void Invoke(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target, args);
            // Pumps so that work the handler posts to the message queue runs before the test reads
            // the result.
            TestUi.Pump();
        }

        [Fact]
        public void MenuItemsShowTheirPanels()
        {
            FormMain main = TestUi.StartMain();
            TestUi.Menu("Settings");
            // Each menu command shows its own panel.
            Assert.True(TestUi.Find<Panel6Options>(main).Visible);
            TestUi.Menu("DomainControllers");
            Assert.True(TestUi.Find<Panel7Dcs>(main).Visible);
            TestUi.Menu("Register");
            Assert.True(TestUi.Find<Panel5Register>(main).Visible);
            TestUi.Menu("Welcome");
            Assert.True(TestUi.Find<Panel1Welcome>(main).Visible);
            // Showing Welcome hides the panel shown before it.
            Assert.False(TestUi.Find<Panel5Register>(main).Visible);
        }

        [Fact]
        public void WelcomeLinksOpenThePickPanelForComputersOrUsers()
        {
            FormMain main = TestUi.StartMain();
            Panel1Welcome welcome = TestUi.Find<Panel1Welcome>(main);
            // imageLink1 starts a computer scan and imageLink2 a user scan; both open the pick
            // panel and set Program.CurrentScanOperation.
            TestUi.Click(TestUi.Find<Control>(welcome, "imageLink1"));
            Assert.True(TestUi.Find<Panel2Pick>(main).Visible);
            Assert.IsType<ComputerScanOperation>(Program.CurrentScanOperation);
            // Back to Welcome so that the second link can be clicked.
            TestUi.Menu("Welcome");
            TestUi.Click(TestUi.Find<Control>(welcome, "imageLink2"));
            Assert.True(TestUi.Find<Panel2Pick>(main).Visible);
            Assert.IsType<UserScanOperation>(Program.CurrentScanOperation);
        }

        [Fact]
        public void AboutShowsTheVersionAndUnregistered()
        {
            FormMain main = TestUi.StartMain();
            TestUi.Menu("About");
            Assert.Equal(Application.ProductVersion, TestUi.Find<Label>(main, "lblVersion").Text);
            // No licence has been entered, so About reports the unregistered state.
            Assert.Equal("Unregistered version", TestUi.Find<Label>(TestUi.Find<Panel4About>(main), "lblRegistered").Text);
        }

        [Fact]
        public void DoubleClickOnTheBannerChangesTheTheme()
        {
            FormMain main = TestUi.StartMain();
            Panel top = TestUi.Find<Panel>(main, "pnlTop");
            Color before = top.BackColor;
            // OnDoubleClick is protected, so it is invoked through reflection instead of being
            // raised by a real double-click.
            Invoke(TestUi.Find<PictureBox>(main, "pictureBox1"), "OnDoubleClick", EventArgs.Empty);
            Assert.NotEqual(before, top.BackColor);
            // The bottom panel takes the same colour as the top one.
            Assert.Equal(top.BackColor, TestUi.Find<Panel>(main, "pnlBottom").BackColor);
            Invoke(TestUi.Find<PictureBox>(main, "pictureBox1"), "OnDoubleClick", EventArgs.Empty);
            // A second double-click brings back the colour from before the first.
            Assert.Equal(before, top.BackColor);
        }

        [Fact]
        public void StartWithLoggingOnWritesTheTraceFile()
        {
            TestUi.StartMain().Dispose();
            // Logging is read from this value under the application's key in the current user
            // hive; "1" turns tracing on at start.
            Registry.CurrentUser.CreateSubKey(Program.ADJRegistryRoot).SetValue("Logging", "1");
            // Closing the form as soon as it shows lets Main return instead of waiting for a user
            // to quit.
            TestUi.OnDialog<FormMain>(f => f.Close());
            // Main is non-public, static and takes no arguments, hence reflection with null for
            // both the target and the arguments.
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            string trace = File.ReadAllText(Program.TraceFile);
            Assert.Contains("Enter Program.Main", trace);
            Assert.Contains("Exit Program.Main", trace);
            // The tracer switch is process-wide; turning it off keeps later tests from writing to
            // the trace file.
            SpecopsSoft.Diagnostics.Tracer.Enabled = false;
        }

        [Fact]
        public void CheckForUpdatesReadsTheVersionDocument()
        {
            // The update check reads version.xml from the base directory; its shipped text is kept
            // so finally can restore it.
            string document = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "version.xml");
            string shipped = File.ReadAllText(document);
            TestUi.StartMain();
            try
            {
                TestUi.Menu("Updates");
                // With the shipped version the check reports no update.
                Assert.Equal("Northwind Active Directory Janitor is up to date!", TestUi.Messages.Last());

                // Raising the version from 1.0.0 to 2.0 makes the document newer than the running
                // build.
                File.WriteAllText(document, shipped.Replace("version=\"1.0.0\"", "version=\"2.0\""));
                // No declines the question that a newer version brings up.
                TestUi.Answer(DialogResult.No);
                TestUi.Menu("Updates");
                Assert.StartsWith("A new version of Northwind Active Directory Janitor is available.", TestUi.Messages.Last());

                // With no document to read, the check reports an error.
                File.Delete(document);
                TestUi.Menu("Updates");
                Assert.StartsWith("An error occured when checking for a new version.", TestUi.Messages.Last());
                // One message per check, three checks in all.
                Assert.Equal(3, TestUi.Messages.Count);
            }
            finally
            {
                // Restored even when an assertion fails, so later tests read the shipped document.
                File.WriteAllText(document, shipped);
            }
        }

        [Fact]
        public void WindowPlaceAndColumnSettingsAreKeptAcrossStarts()
        {
            FormMain main = TestUi.StartMain();
            TestUi.Menu("Scan computers");
            main.Bounds = new Rectangle(30, 40, 950, 650);
            // Closing saves the window's bounds and, because the computer scan was opened, its
            // column settings.
            main.Close();
            Assert.NotNull(Registry.CurrentUser.OpenSubKey("Software\\CaltafenSoft\\Active Directory Janitor\\ComputerColumns\\OU"));

            RegistryKey saved = Registry.CurrentUser.OpenSubKey(Program.ADJRegistryRoot);
            // Left, Top, Width and Height are separate values and read back as the ints set above.
            Assert.Equal(new object[] { 30, 40, 950, 650 }, new[] { "Left", "Top", "Width", "Height" }.Select(n => saved.GetValue(n)));

            // Mono scales the width by its font when the window loads, so only the place is compared.
            main = TestUi.StartMain(false);
            // A new start places the window where it was closed.
            Assert.Equal(new Point(30, 40), main.Location);
        }

        [Fact]
        public void AnUntickedPropertyHasNoColumnAndIsReadBack()
        {
            FormMain main = TestUi.StartMain();
            TestUi.Menu("Scan computers");
            // Adds PC01; Next then leads to the properties page that holds chkBoxAD.
            Panel2Pick pick = TestUi.Pick("pc01");
            TestUi.Click(TestUi.Find<Control>(pick, "lnkNext"));
            CheckedListBox ad = TestUi.Find<CheckedListBox>(main, "chkBoxAD");
            // Found by property name, so the test does not depend on the list's order.
            int os = ad.Items.Cast<ScanProperty>().ToList().FindIndex(p => p.Name == "OsVersion");
            Assert.True(ad.GetItemChecked(os));
            ad.SetItemChecked(os, false);

            // Cancel answers the question raised on leaving the changed page, and keeps the
            // properties page shown.
            TestUi.Answer(DialogResult.Cancel);
            TestUi.Menu("Welcome");
            Assert.StartsWith("The options on this page have been changed.", TestUi.Messages.Single());
            Assert.True(TestUi.Find<Panel8Properties>(main).Visible);

            // The scan ends with its summary dialog, closed as soon as it shows.
            TestUi.OnDialog<ScanSummaryDialog>(d => d.Close());
            // mainLinkScan2 starts the scan from the properties page with the changed options.
            TestUi.Click(TestUi.Find<Control>(main, "mainLinkScan2"));
            Panel3Scan scan = TestUi.Field<Panel3Scan>(main, "_pnlScan");
            TestUi.WaitUntil(() => !scan.IsScanning);
            ScanGrid grid = TestUi.Field<ScanGrid>(scan, "grid");
            // The unticked OsVersion gets no column, while OU, still ticked, does.
            Assert.DoesNotContain(grid.Columns.Cast<Xceed.Grid.Column>(), c => c.FieldName == "OsVersion");
            Assert.Contains(grid.Columns.Cast<Xceed.Grid.Column>(), c => c.FieldName == "OU");
            // The choice is saved per property as a Visible value of "0" under the column's key.
            Assert.Equal("0", Registry.CurrentUser.OpenSubKey("Software\\CaltafenSoft\\Active Directory Janitor\\ComputerColumns\\OsVersion").GetValue("Visible"));
            // A fresh operation reads the saved choice back as disabled.
            Assert.False(new ComputerScanOperation(main).ScanProperties.Single(p => p.Name == "OsVersion").Enabled);
        }
    }
}

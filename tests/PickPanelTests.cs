/*
 * Tests the panel where objects are chosen for a scan: the domain list, tree browsing, adding by
 * name or from a file, removing, starting a scan, switching to users and the move-destination
 * dialog. Open starts the main window, picks a scan from the menu and keeps the pick panel from
 * its private _pnlPick field. Get finds controls inside that panel by name, and Names returns the
 * chosen objects' names sorted. SelectNode walks the tree from its root with Find. After each step
 * the tests read message texts, the chosen names and whether lnkStart is enabled.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using SpecopsSoft.Gui;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
    public class PickPanelTests
    {
        private FormMain main;
        private Panel2Pick pick;

        private void Open(string menu = "Scan computers")
        {
            main = TestUi.StartMain();
            TestUi.Menu(menu);
            pick = TestUi.Field<Panel2Pick>(main, "_pnlPick");
        }

        private T Get<T>(string name) where T : Control
        {
            return TestUi.Find<T>(pick, name);
        }

        private string[] Names()
        {
            // Sorted, so assertions compare names whatever order they were added in.
            return pick.SelectedComputers.Select(o => o.Name).OrderBy(n => n).ToArray();
        }

        /// <summary>Expands the tree until the node with that text shows, and selects it.</summary>
        private static void SelectNode(TreeView tree, string text)
        {
            // Find returns null when no node matches, which clears the selection.
            tree.SelectedNode = Find(tree.Nodes[0], text);
            TestUi.Pump();
        }

        /// <summary>
        /// Depth-first search from node: a node with children is expanded before they are searched,
        /// so the path down to a match ends up open, as do branches visited before it.
        /// </summary>
        private static TreeNode Find(TreeNode node, string text)
        {
            if (node.Text == text)
                return node;
            if (node.Nodes.Count > 0)
                node.Expand();
            // Select is lazy, so FirstOrDefault stops at the first child subtree with a match and
            // later siblings are neither searched nor expanded.
            return node.Nodes.Cast<TreeNode>().Select(n => Find(n, text)).FirstOrDefault(n => n != null);
        }

        [Fact]
        public void DomainListHoldsTheForestsDomainsAndLoadsTheChosenOne()
        {
            Open();
            ComboBox domains = Get<ComboBox>("cboDomain");
            // The combo lists the forest's two domains as AdjDomain items, in this order.
            Assert.Equal(new[] { "corp.example", "emea.corp.example" }, domains.Items.Cast<AdjDomain>().Select(d => d.Name));
            domains.SelectedIndex = 1;
            // Pumping lets the selection change reload the tree.
            TestUi.Pump();
            Assert.Same(domains.Items[1], Program.CurrentScanOperation.CurrentDomain);
            // The tree's root node now names the chosen domain.
            Assert.Equal("emea.corp.example", Get<TreeView>("treAd").Nodes[0].Text);
        }

        [Fact]
        public void BrowseAndAddAContainerWithSubContainers()
        {
            Open();
            // Start stays off while nothing is chosen.
            Assert.False(Get<ImageLink>("lnkStart").LinkEnabled);
            SelectNode(Get<TreeView>("treAd"), "Workstations");
            TestUi.Click(Get<Button>("btnAddAd"));
            // Workstations holds PC01-PC05, PC04 in its Laptops sub-OU, so adding the container
            // takes in its sub-containers; PC06 sits elsewhere.
            Assert.Equal(new[] { "PC01", "PC02", "PC03", "PC04", "PC05" }, Names());
            Assert.Contains("5 computers were added from Workstations.", TestUi.Messages);
            // Both Start and Next come on once objects are chosen.
            Assert.True(Get<ImageLink>("lnkStart").LinkEnabled);
            Assert.True(Get<ImageLink>("lnkNext").LinkEnabled);
        }

        [Fact]
        public void AddByNameAddsThoseStartingSoAndSaysWhenNothingMatched()
        {
            Open();
            // "pc" is a prefix matching all six computers; a pick that adds something shows no
            // message.
            TestUi.Pick("pc");
            Assert.Equal(new[] { "PC01", "PC02", "PC03", "PC04", "PC05", "PC06" }, Names());
            Assert.Empty(TestUi.Messages);
            TestUi.Pick("nosuch");
            // A prefix with no match adds nothing and the list keeps its six.
            Assert.Equal(6, Names().Length);
            Assert.Equal(new[] { "No new computers were added." }, TestUi.Messages);
        }

        [Fact]
        public void ImportFromFileAddsTheFoundAndReportsTheFailed()
        {
            Open();
            string file = Path.GetTempFileName();
            // A header line and then three names: a quoted PC02, PC01 with an extra column, and a
            // name not in the directory.
            File.WriteAllLines(file, new[] { "Name,Department", "\"PC02\"", "PC01,Sales", "NOSUCH" });
            TestUi.Click(Get<ImageLink>("lnkFile"));
            Get<TextBox>("txtFile").Text = file;
            // With this ticked, the first line is taken as a header and not looked up.
            Get<CheckBox>("chkFirstLine").Checked = true;
            // The lookups report on the UI thread that owns the list.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                TestUi.Click(Get<Button>("btnImport"));
                // The file panel is enabled again once the import is over, which is the signal to
                // go on.
                TestUi.WaitUntil(() => Get<Panel>("pnlFile").Enabled);
            }
            finally
            {
                // The switch is process-wide, so it is set back even if the import throws.
                Control.CheckForIllegalCrossThreadCalls = false;
            }
            // PC02 is found despite its quotes and PC01 despite its extra column; NOSUCH is not
            // added.
            Assert.Equal(new[] { "PC01", "PC02" }, Names());
            // One message counts both the added and the failed.
            Assert.StartsWith("2 computers were added. 1 computer could not be added", TestUi.Messages.Single());
            Assert.True(Get<ImageLink>("lnkStart").LinkEnabled);
        }

        [Fact]
        public void RemoveTakesTheSelectedItemsOut()
        {
            Open();
            TestUi.Pick("pc0");
            ListView list = Get<ListView>("lsvSelected");
            // Two of the six are selected.
            list.Items[0].Selected = list.Items[1].Selected = true;
            TestUi.Click(Get<Button>("btnRemove"));
            // Only selected items go, so four remain.
            Assert.Equal(4, Names().Length);
            foreach (ListViewItem item in list.Items)
                item.Selected = true;
            TestUi.Click(Get<Button>("btnRemove"));
            Assert.Empty(Names());
            // An empty list switches Start off again.
            Assert.False(Get<ImageLink>("lnkStart").LinkEnabled);
        }

        [Fact]
        public void StartScanningShowsExactlyTheseObjectsInTheScanPanel()
        {
            Open();
            // Each pick adds one computer.
            TestUi.Pick("pc06");
            TestUi.Pick("pc05");
            TestUi.Click(Get<ImageLink>("lnkStart"));
            Panel3Scan scan = TestUi.Field<Panel3Scan>(main, "_pnlScan");
            // The scan panel becomes the selected panel at once, while its scan may still be
            // running.
            Assert.Same(scan, TestUi.Field<ChildPanel>(main, "_selectedPanel"));
            TestUi.WaitUntil(() => !scan.IsScanning);
            ScanGrid grid = TestUi.Field<ScanGrid>(scan, "grid");
            // Only the two picked objects are scanned.
            Assert.Equal(new[] { "PC05", "PC06" }, grid.DataRows.Cast<ScanObjectRow>().Select(r => r.ScanObject.Name).OrderBy(n => n));
            // The scan panel keeps the pick panel as the one it came from.
            Assert.Same(pick, scan.PreviousPanel);
        }

        [Fact]
        public void ScanUsersClearsTheListAndShowsUsers()
        {
            Open();
            TestUi.Pick("pc");
            TestUi.Menu("Scan users");
            // Switching to a user scan empties the chosen list and retitles the panel.
            Assert.Empty(Names());
            Assert.Equal("Select user accounts to scan", Get<Label>("lblCaption").Text);
            TestUi.Pick("dora");
            Assert.Equal(new[] { "Dora Dahl" }, Names());
        }

        [Fact]
        public void MovesDialogListsContainersAndReturnsTheChosenOne()
        {
            Open();
            // Filled inside the dialog callback and checked after Initialize returns.
            string[] shown = null;
            TestUi.OnDialog<SelectOu>(dlg =>
            {
                TreeView tree = TestUi.Find<TreeView>(dlg, "treAd");
                SelectNode(tree, "Laptops");
                // The root's direct children, read while the dialog is still open.
                shown = tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                TestUi.Click(TestUi.Find<Button>(dlg, "btnOk"));
            });
            // Yes answers the confirmation that follows the choice of destination.
            TestUi.Answer(DialogResult.Yes);
            MoveAction move = new MoveAction();
            Assert.True(move.Initialize(main));
            // Sorted, so the order the dialog lists them in does not matter.
            Assert.Equal(new[] { "Computers", "Domain Controllers", "Users", "Workstations" }, shown.OrderBy(n => n));
            // The caption names the chosen container.
            Assert.Equal("Moving objects to Laptops", move.Caption);
        }
    }
}

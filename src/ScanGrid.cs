/*
 * Hosts the scan results grid: a check box, a status icon, the object name and a state text come
 * first, followed by one column per enabled scan property. Worker threads never touch cells
 * directly. They pass the public SetCellValueDelegate and SetCellBackgroundImageDelegate to the
 * control's Invoke, which runs SetCellValue and SetCellBackgroundImage on the UI thread.
 * ScanManager calls InitializePropertyColumns before adding rows. Check changes from the keyboard
 * or from a cell raise CheckedChanged. After sideways scrolling, the check, icon and name columns
 * are moved so they stay at the left edge.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Gui;
using Xceed.Grid;
using Xceed.Grid.Editors;
using Xceed.Utils.Collections;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanGrid : GridControl {
        /// <summary>
        /// Black text for unselected rows; SelectedBrush is chosen once, against the system
        /// highlight colour.
        /// </summary>
        private static readonly Brush DefaultBrush;
        private static readonly Brush SelectedBrush;
        private readonly ToolTip tip;
        public SetCellBackgroundImageDelegate SetCellBackgroundImageDelegate;
        public SetCellValueDelegate SetCellValueDelegate;

        /// <summary>
        /// Holds Check, Icon and Name in that order, which sets their left-to-right order when
        /// gridFirstVisibleChanged pins them; State is not fixed and scrolls with the property
        /// columns.
        /// </summary>
        private readonly System.Collections.Generic.List<Column> fixedColumns = new System.Collections.Generic.List<Column>();
        private Notification checkedChanged;

        static ScanGrid() {
            DefaultBrush = new SolidBrush(Color.Black);
            double brightness = SystemColors.Highlight.GetBrightness();
            // A highlight darker than brightness 0.7, for example 0.4, gets white text; a lighter
            // one reuses the black brush.
            SelectedBrush = (brightness < 0.7 ? new SolidBrush(Color.White) : DefaultBrush);
        }
        public ScanGrid() {
            BackColor = Color.White;
            GridLineColor = Color.LightGray;
            RowSelectorPane.Visible = false;
            ReadOnly = true;
            BorderStyle = BorderStyle.None;
            SelectionMode = SelectionMode.MultiExtended;
            KeyDown += ScanGrid_KeyDown;
            // Every added row is built from this template, so DataRows hold ScanObjectRows whose
            // cells are ScanObjectCells, and the casts elsewhere rely on that.
            DataRowTemplate = new ScanObjectRow();
            tip = new ToolTip();
            // 20000 ms keeps long header tips, such as the Icon one, open long enough to read.
            tip.AutoPopDelay = 20000;
            GridCheckBox checkBoxViewer = new GridCheckBox();
            ((CheckBox)checkBoxViewer).FlatStyle = FlatStyle.System;
            ((CheckBox)checkBoxViewer).AutoCheck = true;
            checkBoxViewer.FitToCell = true;
            // Check must stay the first column, because ScanObjectCell treats clicks on column
            // index 0 as check toggles; it is made writable inside the otherwise read-only grid.
            Column item = new ScanPropertyColumn(new ScanProperty("Check", "Check", 20, "Check or uncheck to determine the objects that will be used when moving, deleting, enabling and disabling users and computers", typeof(bool)));
            item.Title = "";
            item.MaxWidth = 20;
            item.MinWidth = 20;
            item.CellViewer = checkBoxViewer;
            item.ReadOnly = false;
            Columns.Add(item);
            fixedColumns.Add(item);
            item = new ScanPropertyColumn(new ScanProperty("Icon", "Icon", 20, "The icon indicates the state of the scan for a computer or user. When the icon is a spyglass the scan is still in progress, if the icon has a red cross, an error occurred, see the State column for more information. If the icon displays a user or computer the scan is finished, for computers the icon can in addition also be grey, this indicates that the computer is most likely offline.", typeof(string)));
            item.Title = "";
            item.MaxWidth = 20;
            item.MinWidth = 20;
            Columns.Add(item);
            fixedColumns.Add(item);
            item = new ScanPropertyColumn(new ScanProperty("Name", "Name",
                100,
                "The name of the user or computer that is scanned", typeof(string)));
            Columns.Add(item);
            fixedColumns.Add(item);
            item = new ScanPropertyColumn(new ScanProperty("State", "State", 100, "The State indicates the progress of the scan, during the scan it will say 'Scanning...' and when the scan is finished it will say 'Done', any other message is an error message that was encountered during the scan.", typeof(string)));
            Columns.Add(item);
            // InitializePropertyColumns reads this as FixedHeaderRows[0] to attach the header
            // tooltips.
            ColumnManagerRow headerRow = new ColumnManagerRow();
            FixedHeaderRows.Add(headerRow);
            FirstVisibleColumnChanged += gridFirstVisibleChanged;
            // Exposed as delegates so worker threads can hand them to the control's Invoke.
            SetCellValueDelegate = SetCellValue;
            SetCellBackgroundImageDelegate = SetCellBackgroundImage;
        }
        public bool Sortable {
            set {
                foreach (Column column in Columns) {
                    column.CanBeSorted = value;
                }
            }
        }
        /// <summary>
        /// Built fresh on each read, in DataRows order; empty when nothing is checked.
        /// </summary>
        public System.Collections.Generic.List<ScanObjectRow> CheckedRows {
            get {
                System.Collections.Generic.List<ScanObjectRow> list = new System.Collections.Generic.List<ScanObjectRow>();
                foreach (ScanObjectRow dataRow in DataRows) {
                    if (dataRow.Checked) {
                        list.Add(dataRow);
                    }
                }
                return list;
            }
        }
        public static Brush GetCellBrush(bool isSelected) {
            if (isSelected) {
                return SelectedBrush;
            }
            return DefaultBrush;
        }
        /// <summary>
        /// Compares by reference against the three pinned columns.
        /// </summary>
        private bool ColumnIsFixed(Column col) {
            foreach (Column column in fixedColumns) {
                if (col == column) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// row is a position in DataRows; this must run on the UI thread, as ScanObjectRow arranges
        /// through Invoke.
        /// </summary>
        public void SetCellValue(
            string colName, int row, object value) {
            DataRows[row].Cells[colName].Value = value;
        }
        public void SetCellBackgroundImage(
            string colName, int row, Bitmap image) {
            DataRows[row].Cells[colName].BackgroundImage = image;
        }
        /// <summary>
        /// Any fixed column scrolled off to the left is swapped with the first unpinned visible
        /// column at or after visibleIndex. After that, Check, Icon and Name get visibleIndex,
        /// visibleIndex + 1 and visibleIndex + 2.
        /// </summary>
        private void gridFirstVisibleChanged(object sender, EventArgs e) {
            if (FirstVisibleColumn != null) {
                int visibleIndex = FirstVisibleColumn.VisibleIndex;
                int i = 0;
                while (i < visibleIndex) {
                    Column columnAtVisibleIndex = Columns.GetColumnAtVisibleIndex(i);
                    if (ColumnIsFixed(columnAtVisibleIndex)) {
                        int j = visibleIndex;
                        int count = Columns.Count;
                        for (; j < count; j++) {
                            Column nonFixedColumn =
                                Columns.GetColumnAtVisibleIndex(j);
                            if (nonFixedColumn.Visible &&
                                !ColumnIsFixed(nonFixedColumn)) {
                                columnAtVisibleIndex.VisibleIndex =
                                    nonFixedColumn.VisibleIndex;
                                break;
                            }
                        }
                        // A different column now sits at position i, so i is not advanced and that
                        // position is checked again; if no unpinned column was found, the search
                        // stops.
                        if (j < count) {
                            continue;
                        }
                        break;
                    }
                    i++;
                }
                int offset = 0;
                foreach (Column fixedColumn in fixedColumns) {
                    fixedColumn.VisibleIndex = visibleIndex + offset;
                    offset++;
                }
            }
        }

        public event Notification CheckedChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add => checkedChanged = (Notification) Delegate.Combine(checkedChanged, value);

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove => checkedChanged = (Notification) Delegate.Remove(checkedChanged, value);
        }

        /// <summary>
        /// Called by ScanObjectCell and by the key handler after check changes; does nothing
        /// without subscribers.
        /// </summary>
        public void OnCheckedChanged() {
            if (checkedChanged != null) {
                checkedChanged();
            }
        }
        public void InitializePropertyColumns(
            System.Collections.Generic.List<ScanProperty> properties) {
            // Keeps the first four columns (Check, Icon, Name, State) and drops the property
            // columns from the last call; for example, 7 columns become 4 by removing index 4
            // three times.
            if (Columns.Count > 4) {
                while (Columns.Count > 4) {
                    Columns.Remove(Columns[4]);
                }
            }
            // Disabled properties get no column, so ScanRunner, which walks the grid's columns,
            // never scans them.
            foreach (ScanProperty property in properties) {
                if (property.Enabled) {
                    Columns.Add(new ScanPropertyColumn(property));
                }
            }
            // Handlers are added again on every call. MouseUp is removed first, so a right click
            // opens the menu once; repeated MouseEnter and MouseLeave only set the same tip again.
            foreach (DataCell dataCell in DataRowTemplate.Cells) {
                dataCell.MouseUp -= DataRowTemplate_MouseUp;
                dataCell.MouseUp += DataRowTemplate_MouseUp;
            }
            // Each header cell's tooltip comes from its column, which must be a
            // ScanPropertyColumn.
            if (FixedHeaderRows.Count > 0) {
                ColumnManagerRow columnManagerRow =
                    (ColumnManagerRow)FixedHeaderRows[0];
                foreach (ColumnManagerCell cell in columnManagerRow.Cells) {
                    cell.MouseEnter += cell_MouseEnter;
                    cell.MouseLeave += cell_MouseLeave;
                }
            }
        }
        private void ScanGrid_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Space) {
                // The first selected row decides: if it is checked, every selected row becomes
                // unchecked, otherwise every selected row becomes checked. With nothing selected,
                // only CheckedChanged is raised.
                bool check = true;
                if (SelectedRows.Count > 0) {
                    check = !((ScanObjectRow)SelectedRows[0]).Checked;
                }
                foreach (ScanObjectRow selectedRow in SelectedRows) {
                    selectedRow.Checked = check;
                }
                OnCheckedChanged();
            } else if (e.Control && e.KeyCode == Keys.A) {
                foreach (ScanObjectRow dataRow in DataRows) {
                    dataRow.IsSelected = true;
                }
            }
        }
        private void DataRowTemplate_MouseUp(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                // Shows the grid's ContextMenu at the event's X and Y.
                base.ContextMenu.Show(this, new Point(e.X, e.Y));
            }
        }
        private void cell_MouseEnter(object sender, EventArgs e) {
            ColumnManagerCell columnManagerCell = sender as ColumnManagerCell;
            // Senders that are not header cells are ignored; the tip is set on the whole grid
            // control.
            if (columnManagerCell != null) {
                tip.SetToolTip(this,
                    ((ScanPropertyColumn)columnManagerCell.ParentColumn)
                    .Property.Tip);
            }
        }
        private void cell_MouseLeave(object sender, EventArgs e) {
            tip.SetToolTip(this, "");
        }
    }
}

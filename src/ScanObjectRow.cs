/*
 * Row type for the scan grid, holding the scanned object and its worker thread. Setting State,
 * usually from a worker thread, maps the state to a status text and icon and marshals both onto
 * the UI thread through the grid's Invoke and the delegates ScanGrid exposes.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanObjectRow : DataRow {
        private static readonly SolidBrush brush =
            new SolidBrush(SystemColors.Highlight);

        private ScanningState state;
        public ScanObjectRow() { }
        protected ScanObjectRow(ScanObjectRow template) : base(template) { }

        public AdjObjectName ScanObject { get; set; }
        public Thread WorkerThread { get; set; }
        public bool Checked {
            get {
                // A null Check value counts as unchecked.
                return Cells["Check"].Value != null && (bool)Cells["Check"].Value;
            }
            set => Cells["Check"].Value = value;
        }

        public ScanningState State {
            get => state;
            set {
                state = value;
                string text = "";
                Bitmap image = null;
                switch (state) {
                    case ScanningState.Scanning:
                        text = "Scanning...";
                        image = Program.CurrentScanOperation.SearchImage;
                        break;
                    case ScanningState.Aborted:
                        text = "Aborted";
                        image = Program.CurrentScanOperation.ObjectImageAborted;
                        break;
                    // Error leaves the text empty; ScanRunner writes the message right after
                    // setting this state.
                    case ScanningState.Error:
                        image = Program.CurrentScanOperation.ObjectImageAborted;
                        break;
                    case ScanningState.Done:
                        text = "Done";
                        image = Program.CurrentScanOperation.ObjectImage;
                        break;
                    case ScanningState.DoneOffline:
                        text = "Done";
                        image = Program.CurrentScanOperation.ObjectImageDisabled;
                        break;
                }
                SetCellValue("State", text);
                // Invoke blocks the calling thread until the UI thread has set the image; Index is
                // the position that SetCellBackgroundImage looks up in DataRows.
                GridControl.Invoke(
                    ((ScanGrid)GridControl).SetCellBackgroundImageDelegate,
                    "Icon", Index, image);
            }
        }
        protected override void PaintBackground(GridPaintEventArgs e) {
            // Only selected rows are filled, with the system highlight colour; unselected rows
            // paint no background.
            if (IsSelected) {
                e.Graphics.FillRectangle(brush, e.ClientRectangle);
            }
        }
        protected override Cell CreateCell(Column parentColumn) {
            return new ScanObjectCell(parentColumn);
        }
        /// <summary>
        /// Copies made from the template are ScanObjectRows, which the casts in ScanManager and
        /// ScanGrid depend on.
        /// </summary>
        protected override Row CreateInstance() {
            return new ScanObjectRow(this);
        }
        public void SetCellValue(string columnName, object value) {
            GridControl.Invoke(((ScanGrid)GridControl).SetCellValueDelegate,
                columnName, Index, value);
        }
    }
}

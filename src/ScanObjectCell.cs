/*
 * Cell type for every scan row. It paints a background only when an image is set, leaving
 * selection painting to the row, and it turns a mouse-down on the check column into a check
 * toggle.
 */
using System.Windows.Forms;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    public class ScanObjectCell : DataCell {
        protected ScanObjectCell(ScanObjectCell template) : base(template) { }
        public ScanObjectCell(Column parentColumn) : base(parentColumn) { }

        protected override Cell CreateInstance() {
            return new ScanObjectCell(this);
        }
        protected override void PaintBackground(GridPaintEventArgs e) {
            if (BackgroundImage != null) {
                base.PaintBackground(e);
            }
        }
        protected override void OnMouseDown(MouseEventArgs e) {
            // Index 0 is the Check column added first by ScanGrid.
            if (ParentColumn.Index == 0) {
                bool isChecked = ((ScanObjectRow)ParentRow).Checked;
                // Clicking the box of a selected row sets every selected row to the opposite of
                // this row's state, so a mixed selection becomes uniform.
                if (ParentRow.IsSelected) {
                    foreach (ScanObjectRow selectedRow in GridControl.SelectedRows) {
                        selectedRow.Cells[0].Value = !isChecked;
                    }
                } else {
                    Value = !isChecked;
                    base.OnMouseDown(e);
                }
                ((ScanGrid)GridControl).OnCheckedChanged();
            } else {
                base.OnMouseDown(e);
            }
        }
    }
}

/*
 * Paints an int cell as its number in the selection-aware brush, and leaves zero and non-int
 * values blank, so a count of 0 shows as an empty cell.
 */
using System.Drawing;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanPropertyIntViewer : ICellViewer {
        public int GetFittedHeight(Cell cell, AutoHeightMode mode) => -1;
        public int GetFittedWidth(Cell cell) => -1;
        public bool PaintCellValue(
            GridPaintEventArgs e, Cell cell) {
            if (cell.Value is int) {
                int value = (int)cell.Value;
                if (value != 0) {
                    e.Graphics.DrawString(value.ToString(), cell.Font,
                        ScanGrid.GetCellBrush(cell.ParentRow.IsSelected),
                        0f, 0f);
                }
            }
            return true;
        }
    }
}

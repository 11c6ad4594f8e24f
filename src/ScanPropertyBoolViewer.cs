/*
 * Paints a bool cell as Yes when true, in ScanGrid's selection-aware brush, and leaves it blank
 * when false or not a bool; fitted sizes return -1.
 */
using System.Drawing;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanPropertyBoolViewer : ICellViewer {
        public int GetFittedHeight(Cell cell, AutoHeightMode mode) => -1;
        public int GetFittedWidth(Cell cell) => -1;
        public bool PaintCellValue(
            GridPaintEventArgs e, Cell cell) {
            if (cell.Value is bool && (bool)cell.Value) {
                e.Graphics.DrawString("Yes", cell.Font,
                    ScanGrid.GetCellBrush(cell.ParentRow.IsSelected),
                    0f, 0f);
            }
            return true;
        }
    }
}

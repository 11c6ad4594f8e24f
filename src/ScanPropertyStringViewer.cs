/*
 * Paints a string cell's text at the cell's top left, in ScanGrid's brush for selected or
 * unselected rows; non-string values paint nothing, and fitted sizes return -1.
 */
using System.Drawing;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanPropertyStringViewer : ICellViewer {
        public int GetFittedHeight(Cell cell, AutoHeightMode mode) => -1;
        public int GetFittedWidth(Cell cell) => -1;
        public bool PaintCellValue(
            GridPaintEventArgs e, Cell cell) {
            if (cell.Value is string) {
                string s = (string)cell.Value;
                e.Graphics.DrawString(s, cell.Font,
                    ScanGrid.GetCellBrush(cell.ParentRow.IsSelected), 0f, 0f);
            }
            return true;
        }
    }
}

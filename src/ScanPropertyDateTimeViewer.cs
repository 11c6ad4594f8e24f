/*
 * Paints a DateTime cell in its default ToString format at the cell's top left, and leaves it
 * blank for DateTime.MinValue, DateTime.MaxValue and values that are not DateTime.
 */
using System;
using System.Drawing;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanPropertyDateTimeViewer : ICellViewer {
        public int GetFittedHeight(Cell cell, AutoHeightMode mode) => -1;
        public int GetFittedWidth(Cell cell) => -1;
        public bool PaintCellValue(
            GridPaintEventArgs e, Cell cell) {
            if (cell.Value is DateTime) {
                DateTime dateTime = (DateTime)cell.Value;
                if (dateTime != DateTime.MinValue && dateTime != DateTime.MaxValue) {
                    e.Graphics.DrawString(dateTime.ToString(), cell.Font,
                        ScanGrid.GetCellBrush(cell.ParentRow.IsSelected), 0f, 0f);
                }
            }
            return true;
        }
    }
}

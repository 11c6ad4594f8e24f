/*
 * Paints an int risk from 1 to 100 as vertical bars whose number grows with the risk and whose
 * colour shades from green through yellow to red; any other value leaves the cell empty.
 */
using System;
using System.Drawing;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanPropertyRiskViewer : ICellViewer {
        /// <summary>
        /// Bars are lineWidth wide with lineSpace as their top margin, and they are stepped 5
        /// pixels apart.
        /// </summary>
        private const int lineSpace = 2;
        private const int lineWidth = 3;
        public int GetFittedHeight(Cell cell, AutoHeightMode mode) => -1;
        public int GetFittedWidth(Cell cell) => -1;
        public bool PaintCellValue(
            GridPaintEventArgs e, Cell cell) {
            int risk = 0;
            if (cell.Value != null && cell.Value is int) {
                risk = (int)cell.Value;
            }
            if (risk > 0 && risk <= 100) {
                int width = cell.ParentColumn.Width;
                int height = cell.ParentRow.Height;
                Color lowColor = Color.FromArgb(0, 230, 0);
                Color mediumColor = Color.FromArgb(230, 230, 0);
                Color highColor = Color.FromArgb(220, 0, 0);
                Color barColor;
                double fraction = risk / 100.0;
                // For example, risk 25 gives a fraction of 0.5 after doubling, so the colour is
                // (115, 230, 0), halfway from green to yellow.
                if (fraction < 0.5) {
                    fraction *= 2.0;
                    barColor = Color.FromArgb(
                        (int)Math.Round(lowColor.R + (fraction * (mediumColor.R - lowColor.R))),
                        (int)Math.Round(lowColor.G + (fraction * (mediumColor.G - lowColor.G))),
                        (int)Math.Round(lowColor.B + (fraction * (mediumColor.B - lowColor.B))));
                } else {
                    // For example, risk 75 maps to 0.5, giving (225, 115, 0), halfway from yellow
                    // to red.
                    fraction = (fraction * 2.0) - 1.0;
                    barColor = Color.FromArgb(
                        (int)Math.Round(mediumColor.R + (fraction * (highColor.R - mediumColor.R))),
                        (int)Math.Round(mediumColor.G + (fraction * (highColor.G - mediumColor.G))),
                        (int)Math.Round(mediumColor.B + (fraction * (highColor.B - mediumColor.B))));
                }
                SolidBrush brush = new SolidBrush(barColor);
                // One bar per 5 pixels of the risk's share of the column width: width 100 and risk
                // 60 give 6000 / 100 / 5 = 12 bars, while a narrow column can give 0 and draw
                // nothing.
                int count = (int)Math.Floor(width * risk / 100.0 / 5.0);
                if (count > 0) {
                    RectangleF[] rects = new RectangleF[count];
                    float x = 0f;
                    for (int i = 0; i < count; i++) {
                        // Each bar leaves 2 pixels at the top and bottom, and its height is
                        // clamped at 0 for very short rows.
                        rects[i] = new RectangleF(x,
                            lineSpace, lineWidth, Math.Max(height - 4, 0));
                        x += 5f;
                    }
                    e.Graphics.FillRectangles(brush, rects);
                }
                brush.Dispose();
            }
            return true;
        }
    }
}

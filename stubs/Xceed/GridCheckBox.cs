// Stand-in for the commercial grid's check-box editor (Xceed.Grid.Editors.GridCheckBox): a CheckBox
// that also serves as a column's cell viewer, drawing a check box for a bool Value.
using System;
using System.Windows.Forms;

namespace Xceed.Grid.Editors {
	public class GridCheckBox : CheckBox, ICellViewer {
		private const int BoxSize = 13;

		/// <summary>When set, the box grows to the cell's height (less a 2 px margin each side).</summary>
		public bool FitToCell { get; set; }

		public int GetFittedHeight(Cell cell, AutoHeightMode mode) => BoxSize + 4;
		public int GetFittedWidth(Cell cell) => BoxSize + 4;
		public bool PaintCellValue(GridPaintEventArgs e, Cell cell) {
			var r = e.ClientRectangle;
			int size = FitToCell ? Math.Max(1, Math.Min(r.Width, r.Height) - 4) : BoxSize;
			ControlPaint.DrawCheckBox(e.Graphics, r.X + (r.Width - size) / 2, r.Y + (r.Height - size) / 2, size, size,
				cell.Value is bool value && value ? ButtonState.Checked : ButtonState.Normal);
			return true;
		}
	}
}

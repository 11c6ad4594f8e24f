// Stand-in for the commercial data grid control (Xceed.Grid.GridControl) and its painting types.
// The grid paints itself: header rows (20 px) then data rows (18 px), one cell per visible column in
// display order, scrolled by a vertical bar (rows) and a horizontal bar (whole columns).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Xceed.Utils.Collections;

namespace Xceed.Grid {
	public static class Licenser {
		/// <summary>
		/// The key is only stored in this stub and nothing reads it, unlike Xceed, which checks the
		/// key and will not run the grid without a valid one.
		/// </summary>
		public static string LicenseKey { get; set; }
	}

	public enum AutoHeightMode { None, AllContent, Minimum }

	public interface ICellViewer {
		int GetFittedHeight(Cell cell, AutoHeightMode mode);
		int GetFittedWidth(Cell cell);
		bool PaintCellValue(GridPaintEventArgs e, Cell cell);
	}

	public class GridPaintEventArgs : EventArgs {
		internal GridPaintEventArgs(Graphics graphics, Rectangle clientRectangle) {
			Graphics = graphics;
			ClientRectangle = clientRectangle;
		}
		public Graphics Graphics { get; }
		public Rectangle ClientRectangle { get; }
	}

	/// <summary>The pane of row selectors left of the cells (12 px wide when Visible).</summary>
	public class RowSelectorPane {
		internal GridControl grid;
		private bool visible = true;
		public bool Visible { get => visible; set { visible = value; grid.Changed(); } }
	}

	public class GridControl : Control {
		private readonly VScrollBar vbar = new VScrollBar { Dock = DockStyle.Right, Visible = false };
		private readonly HScrollBar hbar = new HScrollBar { Dock = DockStyle.Bottom, Visible = false, LargeChange = 1 };
		private DataRow template;
		private Column sortColumn;
		private bool sortDescending;
		private Row anchor;
		private Cell hover;
		private int firstColumn;
		private volatile bool repaintPosted;
		private Color gridLineColor = Color.LightGray;
		private BorderStyle borderStyle = BorderStyle.FixedSingle;

		public GridControl() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			Columns = new ColumnList(this);
			DataRows = new DataRowList(this);
			FixedHeaderRows = new RowList(this);
			RowSelectorPane = new RowSelectorPane { grid = this };
			DataRowTemplate = new DataRow();
			vbar.ValueChanged += (s, e) => Invalidate();
			hbar.ValueChanged += (s, e) => {
				if (firstColumn != hbar.Value) {
					firstColumn = hbar.Value;
					FirstVisibleColumnChanged?.Invoke(this, EventArgs.Empty);
				}
				Invalidate();
			};
			Controls.Add(vbar);
			Controls.Add(hbar);
		}

		public event EventHandler FirstVisibleColumnChanged;

		public Color GridLineColor { get => gridLineColor; set { gridLineColor = value; Changed(); } }
		public BorderStyle BorderStyle { get => borderStyle; set { borderStyle = value; Changed(); } }
		public RowSelectorPane RowSelectorPane { get; }
		/// <summary>
		/// Stored but never read, because this stub has no in-cell editing, so no cell can be
		/// edited whatever its value; in Xceed, cells can be edited unless ReadOnly is set.
		/// </summary>
		public bool ReadOnly { get; set; }
		public SelectionMode SelectionMode { get; set; } = SelectionMode.One;
		public ColumnList Columns { get; }
		public DataRowList DataRows { get; }
		public GridList<Row> SelectedRows { get; } = new GridList<Row>();
		public RowList FixedHeaderRows { get; }
		/// <summary>The row that AddNew clones; its cells (made through CreateCell) are cloned for each new row.</summary>
		public DataRow DataRowTemplate {
			get => template;
			set { template = value; value.Attach(this); }
		}
		/// <summary>The column at the horizontal scroll position (a display-order index).</summary>
		public Column FirstVisibleColumn {
			get {
				Column[] order = Columns.InOrder();
				return order.Length == 0 ? null : order[Math.Min(firstColumn, order.Length - 1)];
			}
		}

		/// <summary>Asks for a repaint without waiting on the UI thread, so any thread may change the grid.</summary>
		internal void Changed() {
			if (!IsHandleCreated) return;
			if (!InvokeRequired) {
				Invalidate();
			} else if (!repaintPosted) {
				repaintPosted = true;
				BeginInvoke(new MethodInvoker(() => { repaintPosted = false; Invalidate(); }));
			}
		}

		internal IEnumerable<Row> AllRows() {
			yield return template;
			foreach (Row row in FixedHeaderRows) yield return row;
			foreach (Row row in DataRows) yield return row;
		}

		/// <summary>MultiExtended: a click selects the row alone, Ctrl toggles it, Shift selects the range from the last click.</summary>
		internal void ClickSelect(Row row, MouseButtons button) {
			if (SelectionMode == SelectionMode.None || (button == MouseButtons.Right && row.IsSelected)) return;
			bool multi = SelectionMode == SelectionMode.MultiSimple || SelectionMode == SelectionMode.MultiExtended;
			Keys keys = ModifierKeys;
			if (multi && (keys & Keys.Control) != 0) {
				row.IsSelected = !row.IsSelected;
				anchor = row;
				return;
			}
			int from = anchor == null ? -1 : anchor.Index, to = row.Index;
			foreach (Row selected in SelectedRows) selected.IsSelected = false;
			if (SelectionMode == SelectionMode.MultiExtended && (keys & Keys.Shift) != 0 && from >= 0) {
				for (int i = Math.Min(from, to); i <= Math.Max(from, to); i++) DataRows[i].IsSelected = true;
			} else {
				row.IsSelected = true;
				anchor = row;
			}
		}

		/// <summary>Sorts the rows by the column's values; clicking the same column again reverses the order.</summary>
		internal void Sort(Column column) {
			sortDescending = column == sortColumn && !sortDescending;
			sortColumn = column;
			Comparer<object> comparer = Comparer<object>.Create(CompareValues);
			Func<DataRow, object> key = row => row.Cells.For(column)?.Value;
			DataRow[] rows = DataRows.ToArray();
			DataRows.Reorder(sortDescending ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer));
		}
		private static int CompareValues(object a, object b) {
			if (a == null || b == null) return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			if (a.GetType() == b.GetType() && a is IComparable comparable) return comparable.CompareTo(b);
			return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
		}

		private int SelectorWidth => RowSelectorPane.Visible ? 12 : 0;
		private int FirstRow => vbar.Visible ? vbar.Value : 0;
		private int HeaderHeight => FixedHeaderRows.Count * Row.HeaderHeight;
		private List<Column> ShownColumns() {
			Column[] order = Columns.InOrder();
			List<Column> shown = new List<Column>();
			for (int i = Math.Min(firstColumn, order.Length); i < order.Length; i++)
				if (order[i].Visible) shown.Add(order[i]);
			return shown;
		}

		private void UpdateScrollBars() {
			Column[] order = Columns.InOrder();
			int width = SelectorWidth + order.Where(c => c.Visible).Sum(c => c.Width);
			int rows = DataRows.Count;
			bool h = width > ClientSize.Width;
			int perPage = Math.Max(1, (ClientSize.Height - HeaderHeight - (h ? hbar.Height : 0)) / Row.DataHeight);
			bool v = rows > perPage;
			h = width > ClientSize.Width - (v ? vbar.Width : 0);
			vbar.Visible = v;
			vbar.Maximum = Math.Max(0, rows - 1);
			vbar.LargeChange = perPage;
			vbar.Value = v ? Math.Min(vbar.Value, Math.Max(0, rows - perPage)) : 0;
			hbar.Visible = h;
			hbar.Maximum = Math.Max(0, order.Length - 1);
			hbar.Value = h ? Math.Min(hbar.Value, hbar.Maximum) : 0;
		}

		protected override void OnPaint(PaintEventArgs pe) {
			UpdateScrollBars();
			Graphics g = pe.Graphics;
			List<Column> columns = ShownColumns();
			int y = 0;
			using (Pen pen = new Pen(GridLineColor)) {
				foreach (Row row in FixedHeaderRows) {
					PaintRow(g, pen, row, columns, y);
					y += row.Height;
				}
				DataRow[] rows = DataRows.ToArray();
				for (int i = FirstRow; i < rows.Length && y < ClientSize.Height; i++) {
					PaintRow(g, pen, rows[i], columns, y);
					y += rows[i].Height;
				}
			}
			if (SelectorWidth > 0) g.FillRectangle(SystemBrushes.Control, 0, 0, SelectorWidth, y);
			if (BorderStyle != BorderStyle.None) ControlPaint.DrawBorder(g, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
			base.OnPaint(pe);
		}

		/// <summary>The row paints across its cells; each cell paints with the origin at its top left.</summary>
		private void PaintRow(Graphics g, Pen pen, Row row, List<Column> columns, int y) {
			int h = row.Height, x = SelectorWidth;
			row.PaintBackground(new GridPaintEventArgs(g, new Rectangle(x, y, columns.Sum(c => c.Width), h)));
			foreach (Column column in columns) {
				int w = column.Width;
				Cell cell = row.Cells.For(column);
				if (cell != null) {
					GraphicsState state = g.Save();
					g.SetClip(new Rectangle(x, y, w, h), CombineMode.Intersect);
					g.TranslateTransform(x, y);
					GridPaintEventArgs e = new GridPaintEventArgs(g, new Rectangle(0, 0, w, h));
					cell.PaintBackground(e);
					cell.PaintForeground(e);
					g.Restore(state);
				}
				x += w;
				g.DrawLine(pen, x - 1, y, x - 1, y + h - 1);
			}
			g.DrawLine(pen, SelectorWidth, y + h - 1, x - 1, y + h - 1);
		}

		/// <summary>The cell under a point in the grid's coordinates, header cells included.</summary>
		private Cell CellAt(Point p) {
			if ((vbar.Visible && p.X >= ClientSize.Width - vbar.Width) || (hbar.Visible && p.Y >= ClientSize.Height - hbar.Height))
				return null;
			Column column = null;
			int x = SelectorWidth, y = 0;
			foreach (Column c in ShownColumns()) {
				if (p.X >= x && p.X < x + c.Width) { column = c; break; }
				x += c.Width;
			}
			if (column == null || p.Y < 0) return null;
			foreach (Row header in FixedHeaderRows) {
				if (p.Y < y + header.Height) return header.Cells.For(column);
				y += header.Height;
			}
			int i = FirstRow + (p.Y - y) / Row.DataHeight;
			DataRow[] rows = DataRows.ToArray();
			return i < rows.Length ? rows[i].Cells.For(column) : null;
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			Focus();
			CellAt(e.Location)?.OnMouseDown(e);
		}
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			CellAt(e.Location)?.OnMouseUp(e);
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			Hover(CellAt(e.Location));
		}
		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			Hover(null);
		}
		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);
			if (vbar.Visible)
				vbar.Value = Math.Max(0, Math.Min(vbar.Maximum - vbar.LargeChange + 1, vbar.Value - e.Delta / 40));
		}
		private void Hover(Cell cell) {
			if (cell == hover) return;
			hover?.OnMouseLeave();
			hover = cell;
			cell?.OnMouseEnter();
		}
	}
}

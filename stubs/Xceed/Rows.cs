// Stand-in for the commercial grid's rows, cells and columns (Xceed.Grid): data rows cloned from a
// template, the column manager (header) row, and columns kept in a display order.
using System;
using System.Drawing;
using System.Windows.Forms;
using Xceed.Utils.Collections;

namespace Xceed.Grid {
	public abstract class Row {
		internal const int DataHeight = 18, HeaderHeight = 20;
		internal GridControl grid;
		private bool selected;

		public CellList Cells { get; } = new CellList();
		public GridControl GridControl => grid;
		public int Height => this is ColumnManagerRow ? HeaderHeight : DataHeight;
		/// <summary>The row's current position in DataRows (or FixedHeaderRows); -1 once removed.</summary>
		public int Index => grid == null ? -1 : this is DataRow row ? grid.DataRows.IndexOf(row) : grid.FixedHeaderRows.IndexOf(this);

		public bool IsSelected {
			get => selected;
			set {
				if (selected == value) return;
				selected = value;
				if (grid == null) return;
				if (value) grid.SelectedRows.AddItem(this); else grid.SelectedRows.RemoveItem(this);
				grid.Changed();
			}
		}
		public void Remove() {
			if (this is DataRow row) grid?.DataRows.Remove(row);
			else if (grid != null && grid.FixedHeaderRows.RemoveItem(this)) grid.Changed();
		}
		/// <summary>
		/// In this stub this only asks for a repaint and has no edit to end, unlike Xceed, where
		/// EndEdit commits the row's edits, including a row made by AddNew.
		/// </summary>
		public void EndEdit() => grid?.Changed();

		protected internal abstract Cell CreateCell(Column parentColumn);
		protected internal virtual void PaintBackground(GridPaintEventArgs e) {
			if (IsSelected) e.Graphics.FillRectangle(SystemBrushes.Highlight, e.ClientRectangle);
		}

		internal void Attach(GridControl grid) {
			this.grid = grid;
			foreach (Cell cell in Cells.ToArray()) Cells.RemoveItem(cell);
			foreach (Column column in grid.Columns) AddCell(column);
		}
		/// <summary>A cell added for a new column gets the template cell's mouse handlers.</summary>
		internal void AddCell(Column column) {
			Cell cell = CreateCell(column);
			cell.row = this;
			Cell template = grid.DataRowTemplate == this ? null : grid.DataRowTemplate.Cells.For(column);
			if (template != null && this is DataRow) cell.CopyHandlers(template);
			Cells.AddItem(cell);
		}
	}

	public class DataRow : Row {
		public DataRow() { }
		/// <summary>
		/// The template is ignored in this stub, unlike Xceed, where this constructor copies the
		/// template row's settings; here AddNew copies only the template's cells.
		/// </summary>
		protected DataRow(DataRow template) { }
		protected internal virtual Row CreateInstance() => new DataRow(this);
		protected internal override Cell CreateCell(Column parentColumn) => new DataCell(parentColumn);
	}

	/// <summary>The header row: one ColumnManagerCell per column showing its Title; a click sorts.</summary>
	public class ColumnManagerRow : Row {
		protected internal override Cell CreateCell(Column parentColumn) => new ColumnManagerCell(parentColumn);
		protected internal override void PaintBackground(GridPaintEventArgs e) {
			e.Graphics.FillRectangle(SystemBrushes.Control, e.ClientRectangle);
		}
	}

	public abstract class Cell {
		internal Row row;
		private readonly Column column;
		private object val;
		private Image image;
		private Font font;

		public event MouseEventHandler MouseUp;
		public event EventHandler MouseEnter;
		public event EventHandler MouseLeave;

		protected Cell(Column parentColumn) { column = parentColumn; }
		protected Cell(Cell template) {
			column = template.column;
			val = template.val;
			image = template.image;
			font = template.font;
			CopyHandlers(template);
		}
		internal void CopyHandlers(Cell template) {
			MouseUp = template.MouseUp;
			MouseEnter = template.MouseEnter;
			MouseLeave = template.MouseLeave;
		}

		public Column ParentColumn => column;
		public Row ParentRow => row;
		public GridControl GridControl => row?.grid ?? column?.grid;
		public object Value {
			get => val;
			set { val = value; GridControl?.Changed(); }
		}
		public Image BackgroundImage {
			get => image;
			set { image = value; GridControl?.Changed(); }
		}
		public Font Font {
			get => font ?? GridControl?.Font ?? Control.DefaultFont;
			set { font = value; GridControl?.Changed(); }
		}

		/// <summary>Draws the BackgroundImage centred in the cell (the origin is the cell's top left).</summary>
		protected internal virtual void PaintBackground(GridPaintEventArgs e) {
			Image img = image;
			if (img != null) {
				Rectangle r = e.ClientRectangle;
				e.Graphics.DrawImage(img, r.X + (r.Width - img.Width) / 2, r.Y + (r.Height - img.Height) / 2, img.Width, img.Height);
			}
		}
		/// <summary>The column's CellViewer paints the value; without one (or if it declines) the value's text is drawn.</summary>
		internal virtual void PaintForeground(GridPaintEventArgs e) {
			ICellViewer viewer = column.CellViewer;
			if ((viewer == null || !viewer.PaintCellValue(e, this)) && val != null)
				e.Graphics.DrawString(val.ToString(), Font, row.IsSelected ? SystemBrushes.HighlightText : Brushes.Black, 0f, 0f);
		}
		protected internal virtual void OnMouseDown(MouseEventArgs e) { }
		internal void OnMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);
		internal void OnMouseEnter() => MouseEnter?.Invoke(this, EventArgs.Empty);
		internal void OnMouseLeave() => MouseLeave?.Invoke(this, EventArgs.Empty);
	}

	public class DataCell : Cell {
		public DataCell(Column parentColumn) : base(parentColumn) { }
		protected DataCell(DataCell template) : base(template) { }
		protected internal virtual Cell CreateInstance() => new DataCell(this);
		/// <summary>Selects the row under the pointer as the grid's SelectionMode says.</summary>
		protected internal override void OnMouseDown(MouseEventArgs e) => GridControl?.ClickSelect(ParentRow, e.Button);
	}

	public class ColumnManagerCell : Cell {
		public ColumnManagerCell(Column parentColumn) : base(parentColumn) { }
		internal override void PaintForeground(GridPaintEventArgs e) {
			e.Graphics.DrawString(ParentColumn.Title, Font, SystemBrushes.ControlText, 2f, 3f);
		}
		protected internal override void OnMouseDown(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left && ParentColumn.CanBeSorted) GridControl?.Sort(ParentColumn);
		}
	}

	public class Column {
		internal GridControl grid;
		private string title;
		private int width = 100;
		private bool visible = true;

		/// <summary>
		/// dataType is ignored in this stub, unlike Xceed, which keeps it as the column's DataType.
		/// </summary>
		public Column(string fieldName, Type dataType) {
			FieldName = fieldName;
			title = fieldName;
		}
		public string FieldName { get; }
		public string Title { get => title; set { title = value; grid?.Changed(); } }
		public int Width {
			get => Math.Max(MinWidth, Math.Min(MaxWidth, width));
			set { width = value; grid?.Changed(); }
		}
		public int MinWidth { get; set; }
		public int MaxWidth { get; set; } = int.MaxValue;
		public bool Visible { get => visible; set { visible = value; grid?.Changed(); } }
		/// <summary>Position in display order; setting it moves the column there.</summary>
		public int VisibleIndex {
			get => grid?.Columns.VisibleIndexOf(this) ?? -1;
			set => grid?.Columns.Move(this, value);
		}
		public int Index => grid?.Columns.IndexOf(this) ?? -1;
		public ICellViewer CellViewer { get; set; }
		/// <summary>
		/// Stored but never read, like the grid's ReadOnly, since this stub cannot edit cells.
		/// </summary>
		public bool ReadOnly { get; set; }
		public bool CanBeSorted { get; set; } = true;
	}
}

// Stand-in for the commercial grid's collection types (Xceed.Utils.Collections): the lists of
// columns, rows and cells. Every list is locked on change and enumerates a snapshot, because the
// program changes rows and columns from its scan thread.
using System.Collections;
using System.Collections.Generic;
using Xceed.Grid;

namespace Xceed.Utils.Collections {
	public class GridList<T> : IEnumerable<T> {
		internal readonly List<T> items = new List<T>();

		public int Count { get { lock (items) return items.Count; } }
		public T this[int index] { get { lock (items) return items[index]; } }
		internal int IndexOf(T item) { lock (items) return items.IndexOf(item); }
		internal void AddItem(T item) { lock (items) items.Add(item); }
		internal bool RemoveItem(T item) { lock (items) return items.Remove(item); }
		internal T[] ToArray() { lock (items) return items.ToArray(); }
		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)ToArray()).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class CellList : GridList<Cell> {
		public Cell this[string fieldName] {
			get {
				foreach (Cell cell in this)
					if (cell.ParentColumn.FieldName == fieldName) return cell;
				return null;
			}
		}
		internal Cell For(Column column) {
			foreach (Cell cell in this)
				if (cell.ParentColumn == column) return cell;
			return null;
		}
	}

	public class RowList : GridList<Row> {
		private readonly GridControl grid;
		internal RowList(GridControl grid) { this.grid = grid; }

		public void Add(Row row) {
			row.Attach(grid);
			AddItem(row);
			grid.Changed();
		}
	}

	public class DataRowList : GridList<DataRow> {
		private readonly GridControl grid;
		internal DataRowList(GridControl grid) { this.grid = grid; }

		/// <summary>Makes a row from the grid's DataRowTemplate, its cells cloned from the template's cells.</summary>
		public DataRow AddNew() {
			DataRow template = grid.DataRowTemplate;
			DataRow row = (DataRow)template.CreateInstance();
			row.grid = grid;
			foreach (DataCell cell in template.Cells) {
				Cell copy = cell.CreateInstance();
				copy.row = row;
				row.Cells.AddItem(copy);
			}
			// The row joins DataRows here, before any cell value is set; in Xceed a row from
			// AddNew is committed only when EndEdit is called, and this stub's EndEdit only asks
			// for a repaint.
			AddItem(row);
			grid.Changed();
			return row;
		}
		public void Clear() {
			foreach (DataRow row in ToArray()) Remove(row);
		}
		internal void Remove(DataRow row) {
			row.IsSelected = false;
			if (RemoveItem(row)) row.grid = null;
			grid.Changed();
		}
		internal void Reorder(IEnumerable<DataRow> order) {
			lock (items) {
				List<DataRow> sorted = new List<DataRow>(order);
				items.Clear();
				items.AddRange(sorted);
			}
			grid.Changed();
		}
	}

	public class ColumnList : GridList<Column> {
		private readonly GridControl grid;
		private readonly List<Column> order = new List<Column>();
		internal ColumnList(GridControl grid) { this.grid = grid; }

		/// <summary>Adds the column at the end of the display order and gives every row a cell for it.</summary>
		public void Add(Column column) {
			column.grid = grid;
			lock (items) {
				items.Add(column);
				order.Add(column);
			}
			foreach (Row row in grid.AllRows()) row.AddCell(column);
			grid.Changed();
		}
		public void Remove(Column column) {
			lock (items) {
				items.Remove(column);
				order.Remove(column);
			}
			foreach (Row row in grid.AllRows()) row.Cells.RemoveItem(row.Cells.For(column));
			column.grid = null;
			grid.Changed();
		}
		public Column GetColumnAtVisibleIndex(int visibleIndex) { lock (items) return order[visibleIndex]; }
		internal int VisibleIndexOf(Column column) { lock (items) return order.IndexOf(column); }
		internal Column[] InOrder() { lock (items) return order.ToArray(); }
		internal void Move(Column column, int visibleIndex) {
			lock (items) {
				if (!order.Remove(column)) return;
				order.Insert(System.Math.Max(0, System.Math.Min(visibleIndex, order.Count)), column);
			}
			grid.Changed();
		}
	}
}

/*
 * Grid column bound to one ScanProperty: it takes the property's name, data type, title and width,
 * and it chooses a cell viewer.
 */
using System;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor {
    internal class ScanPropertyColumn : Column {
        private readonly ScanProperty property;
        public ScanPropertyColumn(ScanProperty property) : base(property.Name,
            property.DataType) {
            this.property = property;
            Title = property.DisplayName;
            Width = property.ColumnWidth;
            // The checks run in order, so string wins over UseWeightGraph and the risk graph wins
            // over int and bool; types that none of them match keep the column's default viewer.
            if (property.DataType == typeof(string)) {
                CellViewer = new ScanPropertyStringViewer();
                return;
            }
            if (property.UseWeightGraph) {
                CellViewer = new ScanPropertyRiskViewer();
                return;
            }
            if (property.DataType == typeof(int)) {
                CellViewer = new ScanPropertyIntViewer();
                return;
            }
            if (property.DataType == typeof(bool)) {
                CellViewer = new ScanPropertyBoolViewer();
                return;
            }
            if (property.DataType == typeof(DateTime)) {
                CellViewer = new ScanPropertyDateTimeViewer();
            }
        }
        public ScanProperty Property {
            get { return property; }
        }
    }
}

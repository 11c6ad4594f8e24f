using System;
using System.Reflection;

namespace EvleTra.ActiveDirectoryJanitor {
    /// <summary>Represents a property to scan when pressing "Scan" button</summary>
    internal class ScanProperty {
        private readonly PropertyCost cost;
        private readonly Type dataType;
        private readonly String displayName;
        private readonly String name;
        private readonly string replaceText="";
        private readonly Boolean optional;
        private readonly Type providerType;
        private readonly String tip;
        private readonly Boolean useWeightGraph;

        /// <summary>Constructor for the ScanProperty class</summary>
        /// <param name="name">The name of the property</param>
        /// <param name="displayName">The display name of the property (to show in grid headers)</param>
        /// <param name="columnWidth">The default width of the property's column</param>
        /// <param name="tip">Tip text describing what the property is</param>
        /// <param name="dataType">String that indicates the data type that the scan operation will return when invoking this property</param>
        public ScanProperty(string name, string displayName, Int32 columnWidth, String tip, Type dataType) {
            // This constructor leaves providerType null and optional false. Calling the base
            // InvokeProperty on a property built this way throws a NullReferenceException from the
            // null providerType.
            this.name = name;
            this.displayName = displayName;
            ColumnWidth = columnWidth;
            Enabled = true;
            this.dataType = dataType;
            this.tip = tip;
        }

        /// <summary>Constructor for the ScanProperty class</summary>
        /// <param name="name">The name of the property</param>
        /// <param name="providerType">Type of the <see cref="PropertyScannerBase" /> instance that this property reside in</param>
        /// <param name="displayName">The display name of the property (to show in grid headers)</param>
        /// <param name="columnWidth">Default column width</param>
        /// <param name="enabled">True if scanning this property is enabled by default, False if not.</param>
        /// <param name="cost">The cost to scan this property.</param>
        /// <param name="tip">Tip text describing what the property is</param>
        /// <param name="optional">True if this property is not shown by default, False if it's always shown</param>
        /// <param name="dataType">String that indicates the data type that the scan operation will return when invoking this
        /// property</param>
        /// <param name="replaceText">The replace text.</param>
        /// <param name="useWeightGraph">If set to true the graph will be used in headers</param>
        public ScanProperty(string name, Type providerType, string displayName, Int32 columnWidth, Boolean enabled,
            PropertyCost cost, String tip, Boolean optional, Type dataType, string replaceText, Boolean useWeightGraph) {
            this.name = name;
            this.displayName = displayName;
            ColumnWidth = columnWidth;
            Enabled = enabled;
            this.providerType = providerType;
            this.cost = cost;
            this.optional = optional;
            this.dataType = dataType;
            this.replaceText = replaceText;
            this.tip = tip;
            this.useWeightGraph = useWeightGraph;
        }

        /// <summary>Constructor for the ScanProperty class</summary>
        /// <param name="name">The name of the property</param>
        /// <param name="providerType">Type of the <see cref="PropertyScannerBase" /> instance that this property reside in</param>
        /// <param name="displayName">The display name of the property (to show in grid headers)</param>
        /// <param name="columnWidth">Default column width</param>
        /// <param name="enabled">True if scanning this property is enabled by default, False if not.</param>
        /// <param name="cost">The cost to scan this property.</param>
        /// <param name="tip">Tip text describing what the property is</param>
        /// <param name="optional">True if this property is not shown by default, False if it's always shown</param>
        /// <param name="dataType">String that indicates the data type that the scan operation will return when invoking this
        /// property</param>
        public ScanProperty(string name, Type providerType, string displayName, Int32 columnWidth, Boolean enabled,
            PropertyCost cost, String tip, Boolean optional, Type dataType) : this(name, providerType, displayName, columnWidth, enabled, cost, tip, optional, dataType, "", false) {}

        /// <summary>Gets whether or not to use the weight graph</summary>
        /// <value>True if the weight graph is used in headers.</value>
        public Boolean UseWeightGraph {
            get { return useWeightGraph; }
        }

        /// <summary>Gets the name of the property</summary>
        public string Name {
            get { return name; }
        }

        /// <summary>Gets the name displayed in the scanning data grid view</summary>
        public string DisplayName {
            get { return displayName; }
        }

        /// <summary>Gets the tip text that's displayed when the mouse is kept for a while over the column header in the scanning data grid view</summary>
        public string Tip {
            get { return tip; }
        }

        /// <summary>Gets a value indicating whether this <see cref="ScanProperty" /> is optional</summary>
        public Boolean Optional {
            get { return optional; }
        }

        /// <summary>Gets or sets a value indicating whether this <see cref="ScanProperty" /> is enabled or not</summary>
        public Boolean Enabled { get; set; }

        /// <summary>Gets or sets the width of the column in the scanning grid view</summary>
        public int ColumnWidth { get; set; }

        /// <summary>Gets the cost to scan this property.</summary>
        public PropertyCost Cost {
            get { return cost; }
        }

        /// <summary>Gets the type of the data.</summary>
        public Type DataType {
            get { return dataType; }
        }

        /// <summary>Returns a <see cref="String" /> that represents this instance.</summary>
        /// <returns>A <see cref="String" /> that represents this instance.</returns>
        public override String ToString() {
            return DisplayName;
        }

        /// <summary>Virtual function that's invoked by the scan operation to collect a specific property among multiple objetcs.
        ///     Invokes the public member on the corresponding <see cref="PropertyScannerBase" />-class. (Ie. this property is located in
        ///     the <b>ComputerPropertyScanner</b> class as a member called <b>OsVersion</b>.
        /// </summary>
        /// <param name="provider">Instance of the <see cref="PropertyScannerBase" /> class that holds the structure of the object property (ie.
        ///     <b>ComputerPropertyScanner</b>.
        ///     The underlying property will be located in the correct class).
        /// </param>
        /// <returns>The value</returns>
        public virtual Object InvokeProperty(PropertyScannerBase provider) {
            // Replacement applies only when the provider asks to hide the name and replace text
            // was given. The scanner member is then never invoked.
            if (provider.HideName && !string.IsNullOrEmpty(replaceText)) {
                return replaceText;
            }
            try {
                // InvokeMember wraps exceptions from the member in TargetInvocationException.
                return providerType.InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, 
                    provider, null);
            } catch (Exception ex) {
                // The inner exception is rethrown so callers see the scanner's own error. The
                // throw resets its stack trace.
                if (ex.InnerException!=null) {
                    ex = ex.InnerException;
                }
                throw ex;
            }
        }
    }
}

using System;

namespace EvleTra.ActiveDirectoryJanitor {
    /// <summary>Represents a property to scan when pressing "Scan" button. This class handles the ping ccomputer ping property</summary>
    internal class ComputerPingProperty : ScanProperty {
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
        public ComputerPingProperty(string name, Type providerType, string displayName, Int32 columnWidth, Boolean enabled,
            PropertyCost cost, String tip, Boolean optional, Type dataType, string replaceText, Boolean useWeightGraph) : base(
            name, providerType, displayName, columnWidth, enabled, cost, tip, optional, dataType, replaceText, useWeightGraph) {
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
        public ComputerPingProperty(string name, Type providerType, string displayName, Int32 columnWidth, Boolean enabled,
            PropertyCost cost, String tip, Boolean optional, Type dataType) : base(name, providerType, displayName, columnWidth, enabled, cost, tip, optional, dataType) {}

        /// <summary>Invoked by the scan operation to collect the ping result of a computer.
        ///     Reads the <b>Ping</b> property of the <b>ComputerPropertyScanner</b> and formats it as text.
        /// </summary>
        /// <param name="provider">Instance of the <see cref="PropertyScannerBase" /> class that holds the structure of the object property (ie.
        ///     <b>ComputerPropertyScanner</b>.
        ///     The underlying property will be located in the correct class).
        /// </param>
        /// <returns>The value</returns>
        public override Object InvokeProperty(PropertyScannerBase provider) {
            // A default PingResult is used when the Ping member throws. The catch marks it offline
            // with the exception message.
            PingResult pr = new PingResult();
            try {
                // The cast assumes the provider is a ComputerPropertyScanner. With any other
                // provider, the cast fails inside the try and the cell shows the cast error as
                // text.
                pr = ((ComputerPropertyScanner) provider).Ping;
            } catch (Exception ex) {
                pr.online = false;
                pr.errorMessage = ex.Message;
            }

            string result;
            // An online result shows the round-trip time in milliseconds, for example "12 ms". An
            // offline one shows the error message, which may be null or empty.
            if (pr.online) {
                result = pr.pingTime + " ms";
            } else {
                result = pr.errorMessage;
            }
            return result;
        }
    }
}

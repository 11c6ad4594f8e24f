using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using SpecopsSoft.Diagnostics;
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor {
    /// <summary>The Scan operation for computer objects in Active Directory</summary>
    internal class ComputerScanOperation : ScanOperationBase {
        private readonly Bitmap objectImage;
        private readonly Bitmap objectImageAborted;
        private readonly Bitmap objectImageDisabled;

        /// <summary>Initializes a new instance of the <see cref="ComputerScanOperation" /> class.</summary>
        /// <param name="owner">An <see cref="IWin32Window" /> reference used to host UI (ie. message boxes)</param>
        public ComputerScanOperation(IWin32Window owner) : base(owner) {
            // Each image is left null if its resource is missing. Consumers of ObjectImage and the
            // related properties must allow for null.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "EvleTra.ActiveDirectoryJanitor.Images.workplace.png")) {
                // Not much we can do if this is null; our own resource is missing.
                if (stream != null) {
                    objectImage = new Bitmap(stream);
                }
            }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "EvleTra.ActiveDirectoryJanitor.Images.workplaceGray.png")) {
                // Not much we can do if this is null; our own resource is missing.
                if (stream != null) {
                    objectImageDisabled = new Bitmap(stream);
                }
            }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "EvleTra.ActiveDirectoryJanitor.Images.workplaceCrossed.png")) {
                // Not much we can do if this is null; our own resource is missing.
                if (stream != null) {
                    objectImageAborted = new Bitmap(stream);
                }
            }

            // Register actions
            AddAction(new DisableAction());
            AddAction(new EnableAction());
            AddAction(new DeleteAction());
            AddAction(new MoveAction());
        }

        /// <summary>Gets the image to use for scanned objects</summary>
        public override Bitmap ObjectImage {
            get { return objectImage; }
        }

        /// <summary>Gets the image to use for scanned objects that are disabled</summary>
        public override Bitmap ObjectImageDisabled {
            get { return objectImageDisabled; }
        }

        /// <summary>Gets the image to use for scanned objects that was aborted during scan (disabled)</summary>
        public override Bitmap ObjectImageAborted {
            get { return objectImageAborted; }
        }

        /// <summary>Gets the scan object icon index.</summary>
        /// <value>The scan object icon index.</value>
        protected override int ScanObjectIconIndex {
            // This is an index into the image list of the selection ListView. It has to match the
            // position of the computer icon there.
            get { return 2; }
        }

        /// <summary>Gets the scan object icon index 2.</summary>
        /// <value>The scan object icon index 2.</value>
        public override int ScanObjectIconIndex2 {
            get { return 0; }
        }

        /// <summary>Initializes the scan properties that the operation uses</summary>
        protected override void InitializeProperties() {
            // Only the IP address column uses this. In trial mode its value is replaced for
            // objects whose scanner sets HideName.
            string licenseText = "";

            if (!Licensing.LicenseIsOk) {
                licenseText = "(Hidden in trial)";
            }



            Type computerPropertyScannerType = typeof(ComputerPropertyScanner);

            // Ping uses ComputerPingProperty, so a failed ping shows as its error text instead of
            // throwing.
            AddScanProperty(new ComputerPingProperty("Ping", computerPropertyScannerType, "Ping", 50,
                                                     true, PropertyCost.Net_Expensive, "Flag indicating if the computer is\ncurrently online (based on ping).",
                                                     true, typeof (String)));
            // Each property name must match a public member of ComputerPropertyScanner exactly,
            // because ScanProperty calls it by reflection. It is also the registry subkey used for
            // column settings, so renaming one drops that user's saved layout.
            AddScanProperty(new ScanProperty("OU", computerPropertyScannerType, "OU", 242, true, PropertyCost.AD_Cheap, 
                "The organizational unit that the\ncomputer is contained in.", true, typeof (String)));
            AddScanProperty(new ScanProperty("LogonCount", computerPropertyScannerType, "Logons", 50, true,
                PropertyCost.DC_Medium, "The number of times the computer account has logged on.", true, typeof(Int32)));
            // This is the only property with replace text. With an empty licenseText no
            // replacement happens, because InvokeProperty skips empty replace text.
            AddScanProperty(new ScanProperty("DNSIPAdresses", computerPropertyScannerType, "IP address", 80, true,
                PropertyCost.Net_Expensive, "The IP address(es) of the computer.", true, typeof (String), licenseText, false));
            AddScanProperty(new ScanProperty("LastLogon", computerPropertyScannerType, "Last logon", 77,
                true, PropertyCost.DC_Medium, "The date that the computer account last\nlogged on to a domain controller.\nThe value is displayed as GMT time.", true, typeof (DateTime)));
            AddScanProperty(new ScanProperty("LastLogonServer", computerPropertyScannerType, "Last DC", 107,
                                             true, PropertyCost.DC_Medium, "The domain controller that the\ncomputer account last logged on to.", true, typeof (String)));
            AddScanProperty(new ScanProperty("PasswordLastSet", computerPropertyScannerType, "Password changed", 77,
                                             false, PropertyCost.AD_Cheap, "The date that the computer account's internal password was updated.\nThe value is displayed as GMT time.", true, typeof(DateTime)));
            AddScanProperty(new ScanProperty("AccountDisabled", computerPropertyScannerType, "Disabled", 77,
                                             true, PropertyCost.AD_Cheap, "Flag indicating if the computer account\nis enabled or disabled.", true, typeof(Boolean)));
            AddScanProperty(new ScanProperty("CreatedTime", computerPropertyScannerType, "Created", 70,
                                             true, PropertyCost.AD_Cheap, "The date that the computer account\nwas created in Active Directory.\nThe value is displayed as GMT time.", true, typeof (DateTime)));
            AddScanProperty(new ScanProperty("Description", computerPropertyScannerType, "Description", 100, true,
                                             PropertyCost.AD_Cheap, "The description of the computer object.", true, typeof(String)));
            AddScanProperty(new ScanProperty("OsVersion", computerPropertyScannerType, "Operating System", 152,
                                             true, PropertyCost.AD_Cheap, "The operating system installed on the computer.", true, typeof (String)));
            AddScanProperty(new ScanProperty("OsSP", computerPropertyScannerType, "Service Pack", 96, true, PropertyCost.AD_Cheap,
                "The service pack of the installed\noperating system on the computer.", true, typeof(string)));
            AddScanProperty(new ScanProperty("MSMQInstalled", computerPropertyScannerType, "MSMQ", 47, false,
                PropertyCost.AD_Cheap, "Flag indicating if Microsoft Message Queing\nis installed on the computer.", true, typeof(Boolean)));
            AddScanProperty(new ScanProperty("MSMQInstalldate", computerPropertyScannerType, "MSMQ Date", 77, false,
                PropertyCost.AD_Cheap, "The date that MSMQ was installed.", true, typeof(string)));
            AddScanProperty(new ScanProperty("SpecOpsInstalled", computerPropertyScannerType, "CaltaFen", 46, false,
                PropertyCost.AD_Cheap, "Flag indicating if EvleTra Suite\nis installed on the computer.", true, typeof(Boolean)));
            AddScanProperty(new ScanProperty("SpecOpsInstalledDate", computerPropertyScannerType, "CaltaFen Date", 77, false,
                PropertyCost.AD_Cheap, "The date that CaltaFen was installed.", true, typeof(string)));
            AddScanProperty(new ScanProperty("MSMQServers", computerPropertyScannerType, "MSMQ Servers", 77, false,
                PropertyCost.Client_VeryExpensive, "The MSMQ servers the computer is using.\nCollected from the registry of the computer.", true, typeof(String)));
            AddScanProperty(new ScanProperty("InventoryLastHeartBeat", computerPropertyScannerType, "Caltafen Inventory Heartbeat", 85, false,
                PropertyCost.Client_VeryExpensive, "The heart beat time stamp for Caltafen Inventory. This is collected from the Caltafen Inventory server and indicates when the computer last reported inventory information.", true, typeof(DateTime)));
        }

        /// <summary>Gets the ad objects from ad container.</summary>
        /// <param name="container">The container.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        protected override List<AdObjectName> GetAdObjectsFromAdContainer(ADContainer container, bool recursive) {
            return container.GetComputers(recursive);
        }

        /// <summary>Returns a ComputerPropertyScanner instance to scan the specified computer</summary>
        /// <param name="scanObject">The distinguished AD name of the computer to scan</param>
        /// <returns>
        ///     A ComputerPropertyScanner instance that will scan the properties of the
        ///     specified computer.
        /// </returns>
        public override PropertyScannerBase CreatePropertyScanner(AdjObjectName scanObject) {
            return new ComputerPropertyScanner(scanObject);
        }

        /// <summary>Gets the user message.</summary>
        /// <param name="message">The message.</param>
        public override String GetUserMessage(UserMessages message) {
            switch (message) {
                case UserMessages.ObjectsAddedFromOu:
                    return "{0} computers were added from {1}.";
                case UserMessages.ObjectsAddedFromOuCaption:
                    return "Computers added";
                case UserMessages.ObjectName:
                    return "computer";
                case UserMessages.ObjectsName:
                    return "computers";
                case UserMessages.ObjectNameCapitalized:
                    return "Computer";
                case UserMessages.ObjectsNamecapitalized:
                    return "Computers";
                case UserMessages.PickCaption:
                    return "Select computers to scan";
                // Unlisted messages return an empty string. Callers that format it then show blank
                // text.
                default:
                    return "";
            }
        }

        /// <summary>Gets the ad object from name.</summary>
        /// <param name="name">The name.</param>
        protected override AdObjectName GetAdObjectFromName(string name) {
            // The name is trimmed and lowercased before lookup, so file entries with padding or
            // mixed case still resolve.
            return CurrentDomain.GetComputerNameFromFQDN(name.ToLower().Trim());
        }

        /// <summary>Gets the ad objects names from name.</summary>
        /// <param name="name">The name.</param>
        protected override AdObjectName[] GetAdObjectsNamesFromName(String name) {
            return CurrentDomain.GetComputerNamesFromFQDN(name.ToLower().Trim());
        }
    }
}

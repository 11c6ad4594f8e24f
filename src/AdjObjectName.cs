/*
 * Wraps a directory object name for the scan grid, passing through its path, name and domain (cast
 * to AdjDomain) and adding a HideName flag that ScanManager sets for rows whose name is hidden.
 */
using SpecopsSoft.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor {
    public class AdjObjectName {
        private readonly AdObjectName adObject;
        public AdjObjectName(AdObjectName adObject) : this(adObject, false) { }
        public AdjObjectName(AdObjectName adObject, bool hideName) {
            this.adObject = adObject;
            HideName = hideName;
        }
        public bool HideName { get; set; }
        public string LdapPath => adObject.LdapPath;
        public AdjDomain MyDomain => (AdjDomain)adObject.MyDomain;
        public string Name => adObject.Name;
        public AdObjectName AdObjectName => adObject;
    }
}

/*
 * Base for per-object scanners. It binds one DirectoryEntry to the scanned object's LDAP path at
 * construction and exposes its attributes as properties, which mostly return an empty string or
 * DateTime.MinValue when the attribute is missing. Static helpers perform the writes used by the
 * action classes (delete, enable and disable), convert Active Directory large-integer times, and
 * provide a retrying bind for per-controller reads. The userAccountControl bit constants are
 * shared with derived scanners.
 */
using System;
using System.Threading;
using System.Data;
using System.DirectoryServices;

using SpecopsSoft.Data;
using SpecopsSoft.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
    class PropertyScannerBase
    {
        private readonly DirectoryEntry directoryEntry;
        private readonly AdjDomain domain;
        private readonly bool hideName;
        private readonly string ldapPath;
        /// <summary>
        /// Bit masks within userAccountControl. Only the disabled bit is used here, set with
        /// bitwise or and cleared with and-not.
        /// </summary>
        protected const int AccountBits_AccountDisabled = 0x0002;
        protected const int AccountBits_AccountLockedOut = 0x0010;
        protected const int AccountBits_PasswordExpired = 0x800000;
        protected const int AccountBits_PasswordNeverExpires = 0x10000;

        public PropertyScannerBase (AdjObjectName scanObject)
        {
            ldapPath = scanObject.LdapPath;
            directoryEntry = new DirectoryEntry (ldapPath);
            domain = scanObject.MyDomain;
            // Online starts true and changes only through derived code, such as a ping.
            Online = true;
            hideName = scanObject.HideName;
        }

        protected AdjDomain Domain
        {
            get { return domain; }
        }

        protected string LdapPath
        {
            get { return ldapPath; }
        }

        protected DirectoryEntry DirectoryEntry
        {
            get { return directoryEntry; }
        }

        public bool HideName
        {
            get { return hideName; }
        }

        public bool Online { get; set; }

        /// <summary>
        /// Looks the object's GUID up in the soPrincipal table of the configured inventory
        /// database. A missing connection string throws before the try, so that message is not
        /// prefixed again. Any query error is rethrown with the "Specops Inventory Heartbeat"
        /// prefix, and a null or non-DateTime scalar gives DateTime.MinValue.
        /// </summary>
        public DateTime InventoryLastHeartBeat
        {
            get
            {
                var connStr = SettingsManager.SpecopsInventoryConnectionString;
                if (string.IsNullOrEmpty(connStr))
                    throw new Exception("Specops Inventory Heartbeat: No Specops Inventory server name set. Set this in settings");

                try
                {
                    var guid = DirectoryEntry.Guid;
                    var sql = string.Format("SELECT LastHeartBeat FROM soPrincipal WHERE Guid = {0}", SqlHelper.FixSqlString(guid.ToString(), true));
                    var hbval = SqlHelper.ExecuteScalar(connStr, CommandType.Text, sql) as DateTime?;
                    if (hbval.HasValue)
                        return hbval.Value;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Specops Inventory Heartbeat: {0}", ex.Message));
                }

                return DateTime.MinValue;
            }
        }

        public string CN
        {
            get
            {
                if (DirectoryEntry.Properties["cn"].Count != 0)
                    return DirectoryEntry.Properties["cn"][0].ToString();
                else
                    return "";
            }
        }

        public string Description
        {
            get
            {
                if (DirectoryEntry.Properties["description"].Count != 0)
                    return DirectoryEntry.Properties["description"][0].ToString();
                else
                    return "";
            }
        }

        public DateTime CreatedTime
        {
            get
            {
                // Direct cast, so a whenCreated value that is not a DateTime throws.
                if (DirectoryEntry.Properties["whenCreated"].Count != 0)
                    return (DateTime)DirectoryEntry.Properties["whenCreated"][0];
                else
                    return DateTime.MinValue;
            }
        }

        public string DisplayName
        {
            get
            {
                if (DirectoryEntry.Properties["displayName"].Count != 0)
                    return DirectoryEntry.Properties["displayName"][0].ToString();
                else
                    return "";
            }
        }

        public DateTime PasswordLastSet
        {
            get
            {
                // A pwdLastSet of 0 becomes DateTime.MinValue through ConvertLongToDateTime.
                if (DirectoryEntry.Properties.Contains("pwdLastSet"))
                    return ConvertAdLargeIntPropertyToDateTime(DirectoryEntry.Properties["pwdLastSet"]);
                else
                    return DateTime.MinValue;
            }
        }

        public string DistinguishedName
        {
            get
            {
                var ret = "";
                if (DirectoryEntry.Properties.Contains("distinguishedName"))
                    if (DirectoryEntry.Properties["distinguishedName"].Count != 0)
                        ret = DirectoryEntry.Properties["distinguishedName"][0].ToString();
                return ret;
            }
        }

        /// <summary>
        /// Builds "domain, outer OU, ..., inner OU" from the parent path. DC parts are joined with
        /// dots in order, OU parts are prepended so the outermost one ends up first, and CN parts
        /// or parts without exactly one "=" are dropped. For example,
        /// OU=Sales,OU=East,DC=corp,DC=example gives "corp.example, East, Sales".
        /// </summary>
        public string OU
        {
            get
            {
                string[] split;
                var path = DirectoryEntry.Parent.Path;
                path = path.Replace("LDAP://", "");
                var resultOu = new System.Text.StringBuilder();
                var domain = "";
                foreach (var s in path.Split(new [] { ',' }))
                {
                    split = s.Split(new [] { '=' });
                    if (split.Length == 2)
                    {
                        var key = split[0].Trim();
                        var val = split[1].Trim();
                        if (string.Compare(key, "DC") == 0)
                            if (string.IsNullOrEmpty(domain))
                                domain = val;
                            else
                                domain = string.Format("{0}.{1}", domain, val);
                        else if (string.Compare(key, "OU") == 0)
                        {
                            resultOu.Insert(0, val);
                            resultOu.Insert(0, ", ");
                        }
                    }
                }

                resultOu.Insert(0, domain);
                return resultOu.ToString();
            }
        }

        public bool Enabled
        {
            get { return !AccountDisabled; }
        }

        public bool AccountDisabled
        {
            get
            {
                // Throws if userAccountControl is missing, because Value is then null and cannot
                // be unboxed. For example, flags 0x0202 & 0x0002 is nonzero, so the result is
                // true.
                var flags = (int)DirectoryEntry.Properties["userAccountControl"].Value;
                return (flags & AccountBits_AccountDisabled) == AccountBits_AccountDisabled;
            }
            // Read-modify-write of userAccountControl on this scanner's own entry, committed
            // immediately. All other bits are preserved.
            set
            {
                if (value)
                {
                    // disable the account
                    var flags = (int)DirectoryEntry.Properties["userAccountControl"].Value;
                    DirectoryEntry.Properties["userAccountControl"].Value = flags | AccountBits_AccountDisabled;
                    DirectoryEntry.CommitChanges();
                }
                else
                {
                    // enable the account
                    var flags = (int)DirectoryEntry.Properties["userAccountControl"].Value;
                    DirectoryEntry.Properties["userAccountControl"].Value = flags & ~AccountBits_AccountDisabled;
                    DirectoryEntry.CommitChanges();
                }
            }
        }

        /// <summary>
        /// Retries construction up to DcRetryCount times, with a random pause of 1000 to 4999 ms
        /// between attempts. With a count of 3, the third failure is rethrown after two pauses.
        /// </summary>
        protected static DirectoryEntry OpenObjectInAd(string ldapPath)
        {
            var rnd = new Random();

            var maxRetries = SettingsManager.DcRetryCount;
            var retries = 0;

            while (true)
            {
                try
                {
                    return (new DirectoryEntry (ldapPath));
                }
                catch
                {
                    retries++;
                    if (retries == maxRetries)
                        throw;
                    Thread.Sleep(rnd.Next(1000, 5000));
                }
            }
        }

        /// <summary>
        /// Treats the value as 100-nanosecond ticks since the 1601 Windows file time base. Zero,
        /// negative values and long.MaxValue give DateTime.MinValue. For example, 864000000000
        /// ticks is exactly one day past the base.
        /// </summary>
        public static DateTime ConvertLongToDateTime(long longValue)
        {
            if ((longValue > 0) && (longValue < long.MaxValue))
                return (new DateTime (1601, 1, 1, 0, 0, 0)).AddTicks(longValue);
            else
                return DateTime.MinValue;
        }

        /// <summary>
        /// When the helper returns no value, the result is DateTime.MinValue.
        /// </summary>
        public static DateTime ConvertAdLargeIntPropertyToDateTime(PropertyValueCollection property)
        {
            var value = ActiveDirectoryManager.ConvertAdLargeIntPropertyToLong(property);
            if (!value.HasValue)
                return DateTime.MinValue;

            return ConvertLongToDateTime(value.Value);
        }

        /// <remarks>
        /// Because Active Directory implements access control lists,
        /// an application that uses the nonoverloaded Delete method might not be
        /// able to delete some subnodes even though the application has
        /// sufficient permission to delete the parent node.  In this case, if
        /// there are too many subnodes to delete one by one, the application
        /// can use the DeleteTree method to delete the entire subtree
        /// recursively.
        /// </remarks>
        /// <param name="ldapPath"></param>
        public static void RemoveComputerFromAD(string ldapPath)
        {
            // Tries DeleteTree first. If that is refused with UnauthorizedAccessException, it
            // falls back to removing descendants one by one through each parent. The current
            // identity and the object's GUID are logged before any deletion.
            Tracer.LogEntrance();
            Tracer.Log("Creating reference to computer with LDAP Path: '" + ldapPath + "'.");
            using (var entry = new DirectoryEntry(ldapPath))
            {
                Tracer.Log("Reference created.");
                var currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                Tracer.Log("Current user name is: '" + currentIdentity.Name + "'");
                string guid = entry.Guid.ToString();
                Tracer.Log("Computer GUID is '" + guid + "'");
                try
                {
                    entry.DeleteTree();
                }
                catch (UnauthorizedAccessException)
                {
                    using (var parent = entry.Parent)
                        DeleteSelfAndDescendants(entry, parent);
                }
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Depth first: each child subtree is removed before its parent, so every entry is a leaf
        /// when Children.Remove runs on it.
        /// </summary>
        private static void DeleteSelfAndDescendants(DirectoryEntry entry, DirectoryEntry parent)
        {
            foreach (DirectoryEntry childEntry in entry.Children)
                DeleteSelfAndDescendants(childEntry, entry);
            parent.Children.Remove(entry);
            entry.Dispose();
        }

        /// <summary>
        /// Disables an account in active directory.
        /// </summary>
        /// <param name="ldapPath">LDAPPath</param>
        public static void DisableAccount(string ldapPath)
        {
            // Same read-modify-write as the AccountDisabled setter, but on a private entry that is
            // disposed after the commit. The other userAccountControl bits are kept.
            using (var dirEntry = new DirectoryEntry(ldapPath))
            {
                var flags = (int)dirEntry.Properties["userAccountControl"].Value;
                dirEntry.Properties["userAccountControl"].Value = flags | AccountBits_AccountDisabled;
                dirEntry.CommitChanges();
            }
        }

        /// <summary>
        /// Enables an account in active directory.
        /// </summary>
        /// <param name="ldapPath">LDAPPath</param>
        public static void EnableAccount(string ldapPath)
        {
            // Clears only the disabled bit, so 0x0202 becomes 0x0200, and commits before the entry
            // is disposed.
            using (var dirEntry = new DirectoryEntry(ldapPath))
            {
                var flags = (int)dirEntry.Properties["userAccountControl"].Value;
                dirEntry.Properties["userAccountControl"].Value = flags & ~AccountBits_AccountDisabled;
                dirEntry.CommitChanges();
            }
        }
    }
}

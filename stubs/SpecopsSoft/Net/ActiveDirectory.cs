// Stand-in for the maker's SpecopsSoft.Net.ActiveDirectory library: domains, containers and the objects in them,
// read through System.DirectoryServices (the Active Directory stand-in).
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace SpecopsSoft.Net.ActiveDirectory
{
    public class AdObjectName
    {
        public AdObjectName(string name, string ldapPath, Domain myDomain)
        {
            Name = name;
            LdapPath = ldapPath;
            MyDomain = myDomain;
        }

        public string Name { get; }
        public string LdapPath { get; }
        /// <summary>The domain object through which this object was found.</summary>
        public Domain MyDomain { get; }
        public override string ToString() => Name;
    }

    public class ADContainer
    {
        string className;

        public ADContainer(string ldapPath, string name)
        {
            LDAPPath = ldapPath;
            Name = name;
        }

        public virtual string Name { get; }
        public virtual string LDAPPath { get; }
        /// <summary>The domain this container was reached through.</summary>
        protected internal Domain OwnerDomain { get; set; }

        /// <summary>The most specific objectClass, e.g. "organizationalUnit" or "container".</summary>
        public virtual string ClassName
        {
            get
            {
                if (className == null)
                    using (var entry = new DirectoryEntry(LDAPPath))
                    {
                        var classes = entry.Properties["objectClass"];
                        className = (string)classes[classes.Count - 1];
                    }
                return className;
            }
        }

        public virtual List<AdObjectName> GetComputers(bool recursive) => Names("(objectCategory=computer)", recursive);
        public virtual List<AdObjectName> GetUsers(bool recursive) => Names("(&(objectCategory=person)(objectClass=user))", recursive);

        /// <summary>The organizational units and containers below this one.</summary>
        public virtual List<OU> GetContainers(bool recursive) =>
            Search("(|(objectClass=organizationalUnit)(objectClass=container))", recursive ? SearchScope.Subtree : SearchScope.OneLevel)
                .Where(e => !string.Equals(e.Path, LDAPPath, StringComparison.OrdinalIgnoreCase))
                .Select(e => new OU(e.Path, (string)e.Properties["name"][0]) { OwnerDomain = OwnerDomain }).ToList();

        protected List<AdObjectName> Names(string filter, bool recursive) =>
            Search(filter, recursive ? SearchScope.Subtree : SearchScope.OneLevel)
                .Select(e => new AdObjectName((string)e.Properties["name"][0], e.Path, OwnerDomain)).ToList();

        protected List<DirectoryEntry> Search(string filter, SearchScope scope)
        {
            using (var searcher = new DirectorySearcher(filter) { SearchRoot = new DirectoryEntry(LDAPPath), SearchScope = scope })
            using (var results = searcher.FindAll())
                return results.Cast<SearchResult>().Select(r => r.GetDirectoryEntry()).ToList();
        }

        /// <summary>Escapes the characters that are special in an LDAP filter value.</summary>
        protected internal static string Escape(string value) =>
            value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
    }

    public class OU : ADContainer
    {
        public OU(string ldapPath, string name) : base(ldapPath, name) { }
    }

    public class Domain : ADContainer
    {
        const string Computer = "(&(objectCategory=computer)", User = "(&(objectCategory=person)(objectClass=user)";

        public Domain(string ldapPath, string name) : base(ldapPath, name)
        {
            OwnerDomain = this;
        }

        /// <summary>The domain of this computer, named by its DNS name.</summary>
        public static Domain GetCurrentComputersDomain()
        {
            var dn = RootDse("defaultNamingContext");
            var p = Partitions().First(x => string.Equals(x.Dn, dn, StringComparison.OrdinalIgnoreCase));
            return new Domain("LDAP://" + p.Dn, p.Dns);
        }

        /// <summary>Every domain of the forest, this computer's own included.</summary>
        public static List<Domain> GetAllTrustedDomains() => Partitions().Select(p => new Domain("LDAP://" + p.Dn, p.Dns)).ToList();

        /// <summary>The DNS names of the domain's controllers (members of its Domain Controllers group by primary group).</summary>
        public virtual string[] GetDCPaths() =>
            Search(Computer + "(primaryGroupID=516))", SearchScope.Subtree).Select(e => (string)e.Properties["dNSHostName"][0]).ToArray();

        public virtual AdObjectName GetComputerNameFromFQDN(string name) =>
            Names(Computer + "(|(dNSHostName=" + Escape(name) + ")(name=" + Escape(name) + ")))", true).FirstOrDefault();

        public virtual AdObjectName[] GetComputerNamesFromFQDN(string start) => Names(Computer + "(name=" + Escape(start) + "*))", true).ToArray();
        public virtual AdObjectName GetUserNameFromName(string name) => Names(User + "(sAMAccountName=" + Escape(name) + "))", true).FirstOrDefault();
        public virtual AdObjectName[] GetUsersFromName(string start) => Names(User + "(sAMAccountName=" + Escape(start) + "*))", true).ToArray();

        internal static string RootDse(string name)
        {
            using (var entry = new DirectoryEntry("LDAP://RootDSE"))
                return (string)entry.Properties[name][0];
        }

        /// <summary>The forest's domain partitions: naming context, DNS name and NetBIOS name, from their crossRef objects.</summary>
        internal static List<(string Dn, string Dns, string NetBios)> Partitions()
        {
            using (var searcher = new DirectorySearcher("(&(objectClass=crossRef)(nETBIOSName=*))"))
            {
                searcher.SearchRoot = new DirectoryEntry("LDAP://CN=Partitions," + RootDse("configurationNamingContext"));
                using (var results = searcher.FindAll())
                    return results.Cast<SearchResult>().Select(r => r.GetDirectoryEntry().Properties)
                        .Select(p => ((string)p["nCName"][0], (string)p["dnsRoot"][0], (string)p["nETBIOSName"][0])).ToList();
            }
        }
    }
}

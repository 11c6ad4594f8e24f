// Stand-in for the maker's SpecopsSoft.Net.ActiveDirectory name translation (the IADsNameTranslate wrapper):
// canonical names (corp.example/Users/x), NT4 account names (CORP\x) and distinguished names, resolved in the directory.
using System;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;

namespace SpecopsSoft.Net.ActiveDirectory
{
    public enum NameFormat { CanonicalName, NT4AccountName, Dn }

    public static class NameTranslate
    {
        public static string Translate(string name, NameFormat from, NameFormat to)
        {
            var parts = Domain.Partitions();
            var dn = name;
            if (from == NameFormat.NT4AccountName)
            {
                var s = name.IndexOf('\\');
                var p = parts.FirstOrDefault(x => Same(x.NetBios, name.Substring(0, s)));
                var account = name.Substring(s + 1);
                dn = p.Dn == null || account == "" ? p.Dn : FindDn(p.Dn, "(sAMAccountName=" + ADContainer.Escape(account) + ")", SearchScope.Subtree);
            }
            else if (from == NameFormat.CanonicalName)
            {
                var names = name.TrimEnd('/').Split('/');
                dn = parts.FirstOrDefault(x => Same(x.Dns, names[0])).Dn;
                foreach (var n in names.Skip(1))
                    dn = dn == null ? null : FindDn(dn, "(name=" + ADContainer.Escape(n) + ")", SearchScope.OneLevel);
            }
            var d = dn == null ? default : parts.Where(x => dn.EndsWith(x.Dn, StringComparison.OrdinalIgnoreCase)).OrderBy(x => -x.Dn.Length).FirstOrDefault();
            if (d.Dn == null || FindDn(dn, "(objectClass=*)", SearchScope.Base) == null)
                throw new COMException("Name translation: Could not find the name or insufficient right to see name.", unchecked((int)0x80072116));
            if (to == NameFormat.Dn)
                return dn;
            if (to == NameFormat.NT4AccountName)
                return d.NetBios + "\\" + (Same(dn, d.Dn) ? "" : (string)new DirectoryEntry("LDAP://" + dn).Properties["sAMAccountName"][0]);
            var rdns = dn.Substring(0, dn.Length - d.Dn.Length).TrimEnd(',').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return d.Dns + "/" + string.Join("/", Enumerable.Reverse(rdns).Select(r => r.Substring(r.IndexOf('=') + 1)));
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static string FindDn(string baseDn, string filter, SearchScope scope)
        {
            using (var searcher = new DirectorySearcher(filter) { SearchRoot = new DirectoryEntry("LDAP://" + baseDn), SearchScope = scope })
            {
                try
                {
                    var r = searcher.FindOne();
                    return r == null ? null : (string)r.GetDirectoryEntry().Properties["distinguishedName"][0];
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }
    }
}

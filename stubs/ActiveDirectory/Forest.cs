// Stand-in for the Active Directory forest behind ADSI: the in-memory directory read from forest.xml, its typed
// attribute values, the constructed attributes (tokenGroups, msDS-User-Account-Control-Computed) and the LDAP filters.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    internal sealed class Node
    {
        public string Rdn, Cls;
        public Node Parent;
        public readonly List<Node> Kids = new List<Node>();
        // Attribute values by name; a per-controller value is kept under "name.dclabel".
        public readonly Dictionary<string, List<object>> A = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);

        public string DN => Parent == null ? Rdn : Rdn + "," + Parent.DN;
        public Node Root => Parent == null ? this : Parent.Root;
        public IEnumerable<string> Names => A.Keys.Select(k => k.Split('.')[0]).Concat(new[] { "distinguishedName" }).Distinct(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<Node> All()
        {
            yield return this;
            foreach (var k in Kids)
                foreach (var n in k.All())
                    yield return n;
        }

        /// <summary>The values as the controller labelled dc holds them; with no controller, the first controller's.</summary>
        public List<object> Get(string a, string dc)
        {
            List<object> v;
            if (a.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase))
                return new List<object> { DN };
            // Here tokenGroups is computed on every read, whatever the search scope; Active
            // Directory returns tokenGroups only to base-scope reads of the object.
            if (a.Equals("tokenGroups", StringComparison.OrdinalIgnoreCase))
                return Forest.TokenGroups(this);
            if (a.Equals("msDS-User-Account-Control-Computed", StringComparison.OrdinalIgnoreCase))
                return new List<object> { Forest.ComputedFlags(this) };
            if (dc != null && A.TryGetValue(a + "." + dc, out v) || A.TryGetValue(a, out v))
                return v;
            var k = dc == null ? A.Keys.FirstOrDefault(x => x.StartsWith(a + ".", StringComparison.OrdinalIgnoreCase)) : null;
            return k == null ? null : A[k];
        }

        public object One(string a) => Get(a, null)?[0];
        public long Long(string a) => One(a) as long? ?? 0;
    }

    internal static class Forest
    {
        public static readonly object Sync = new object();
        public static readonly List<Node> Roots = new List<Node>();
        const StringComparison Ic = StringComparison.OrdinalIgnoreCase;
        const string Ints = "|userAccountControl|logonCount|badPwdCount|primaryGroupID|msDS-Behavior-Version|";
        const string Larges = "|lastLogon|pwdLastSet|accountExpires|lockoutTime|badPasswordTime|lockoutDuration|maxPwdAge|";
        // Most specific class -> its objectClass chain after "top" / its objectCategory.
        public static readonly Dictionary<string, string> Classes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["domainDNS"] = "domain domainDNS/Domain-DNS", ["organizationalUnit"] = "organizationalUnit/Organizational-Unit",
            ["container"] = "container/Container", ["user"] = "person organizationalPerson user/Person",
            ["computer"] = "person organizationalPerson user computer/Computer", ["group"] = "group/Group",
            ["crossRef"] = "crossRef/Cross-Ref", ["mSMQConfiguration"] = "mSMQConfiguration/MSMQ-Configuration",
            ["serviceConnectionPoint"] = "leaf connectionPoint serviceConnectionPoint/Service-Connection-Point",
        };
        static string schema;

        static Forest()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forest.xml");
            if (!File.Exists(file))
                file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Forest).Assembly.CodeBase).LocalPath), "forest.xml");
            foreach (var e in XDocument.Load(file).Root.Elements())
                Roots.Add(Make(e, null));
        }

        static Node Make(XElement e, Node parent)
        {
            var n = new Node { Cls = e.Name.LocalName, Parent = parent };
            var name = (string)e.Attribute("n");
            var type = n.Cls == "organizationalUnit" ? "ou" : "cn";
            n.Rdn = parent == null ? (string)e.Attribute("dn") : type.ToUpper() + "=" + name;
            if (schema == null) schema = (string)e.Attribute("schemaNamingContext");
            string c;
            if (!Classes.TryGetValue(n.Cls, out c)) c = n.Cls + "/" + n.Cls;
            var cs = c.Split('/');
            n.A["objectClass"] = ("top " + cs[0]).Split(' ').ToList<object>();
            n.A["objectCategory"] = new List<object> { "CN=" + cs[1] + "," + schema };
            if (parent != null) { Set(n, type, name); Set(n, "name", name); }
            if (n.Cls == "computer") { Set(n, "sAMAccountName", name + "$"); Set(n, "userAccountControl", "4096"); Set(n, "primaryGroupID", "515"); }
            if (n.Cls == "user") { Set(n, "sAMAccountName", name); Set(n, "userAccountControl", "512"); Set(n, "primaryGroupID", "513"); }
            if (n.Cls == "group") Set(n, "sAMAccountName", name);
            Set(n, "whenCreated", "-1000d");
            foreach (var at in e.Attributes())
            {
                var k = at.Name.LocalName;
                if (k == "rid")
                    Set(n, "objectSid", SidString(n.Root.One("objectSid")) + "-" + at.Value);
                else if (k != "n" && k != "dn")
                    Set(n, k, at.Value);
            }
            foreach (var k in e.Elements())
                n.Kids.Add(Make(k, n));
            return n;
        }

        static void Set(Node n, string key, string s)
        {
            var a = "|" + key.Split('.')[0] + "|";
            n.A[key] = s.Split('|').Select(v =>
                a == "|objectGUID|" ? new Guid(v).ToByteArray()
                : a == "|objectSid|" ? Sid(v)
                : Ints.IndexOf(a, Ic) >= 0 ? int.Parse(v)
                : Larges.IndexOf(a, Ic) >= 0 ? (IsOffset(v) ? (Now + Offset(v)).ToFileTimeUtc() : long.Parse(v))
                : a == "|whenCreated|" ? Now + Offset(v)
                : (object)v).ToList();
        }

        static readonly DateTime Now = DateTime.UtcNow;
        static bool IsOffset(string v) => Regex.IsMatch(v, @"^-?\d+[dhm]$");
        static TimeSpan Offset(string v)
        {
            var x = double.Parse(v.Substring(0, v.Length - 1), CultureInfo.InvariantCulture);
            var u = v[v.Length - 1];
            return u == 'd' ? TimeSpan.FromDays(x) : u == 'h' ? TimeSpan.FromHours(x) : TimeSpan.FromMinutes(x);
        }

        public static byte[] Sid(string s)
        {
            var id = new SecurityIdentifier(s);
            var b = new byte[id.BinaryLength];
            id.GetBinaryForm(b, 0);
            return b;
        }

        static string SidString(object b) => b is byte[] ? new SecurityIdentifier((byte[])b, 0).Value : null;

        public static Node Find(string dn)
        {
            lock (Sync)
                return Roots.SelectMany(r => r.All()).FirstOrDefault(n => string.Equals(n.DN, dn, Ic));
        }

        public static string DefaultNamingContext => (string)Find("RootDSE").One("defaultNamingContext");

        /// <summary>True for a domain's DNS name and for a domain controller's DNS host name.</summary>
        public static bool IsServer(string host)
        {
            lock (Sync)
                return Roots.SelectMany(r => r.All()).Any(n =>
                    n.Cls == "crossRef" && string.Equals((string)n.One("dnsRoot"), host, Ic) ||
                    n.Cls == "computer" && (((int?)n.One("userAccountControl") ?? 0) & 0x2000) != 0 && string.Equals((string)n.One("dNSHostName"), host, Ic));
        }

        /// <summary>The SIDs of every group reached through memberOf, and of the primary group.</summary>
        public static List<object> TokenGroups(Node n)
        {
            // Every group reached through memberOf is counted here, distribution groups included;
            // Active Directory's tokenGroups holds only the SIDs of security groups.
            var sids = new List<string>();
            Action<Node> walk = null;
            walk = x =>
            {
                foreach (string dn in x.Get("memberOf", null) ?? new List<object>())
                {
                    var g = Find(dn);
                    var s = g == null ? null : SidString(g.One("objectSid"));
                    if (s != null && !sids.Contains(s)) { sids.Add(s); walk(g); }
                }
            };
            walk(n);
            var pg = n.One("primaryGroupID");
            var ps = SidString(n.Root.One("objectSid")) + "-" + pg;
            if (pg != null && !sids.Contains(ps)) sids.Add(ps);
            return sids.Select(s => (object)Sid(s)).ToList();
        }

        /// <summary>0x10 while lockoutTime plus the domain's lockoutDuration lies ahead; 0x800000 when the password
        /// was never set or is older than the domain's maxPwdAge and does not "never expire".</summary>
        public static int ComputedFlags(Node n)
        {
            long now = DateTime.UtcNow.ToFileTimeUtc(), locked = n.Long("lockoutTime"), set = n.Long("pwdLastSet");
            long max = Math.Abs(n.Root.Long("maxPwdAge"));
            var f = 0;
            // Here a lockoutDuration of 0 never sets 0x10, since lockoutTime + 0 already lies in
            // the past; in Active Directory a zero duration keeps the account locked until it is
            // unlocked by hand.
            if (locked > 0 && locked + Math.Abs(n.Root.Long("lockoutDuration")) > now) f |= 0x10;
            if ((((int?)n.One("userAccountControl") ?? 0) & 0x10000) == 0 && (set == 0 || max != 0 && set + max < now)) f |= 0x800000;
            return f;
        }

        // LDAP filter: (&...) (|...) (!...) (attr=value) with * wildcards, presence and \hh escapes; case-insensitive.
        public static Func<Node, bool> Filter(string f, ref int i)
        {
            Func<Node, bool> r;
            var c = f[++i];
            if (c == '&' || c == '|')
            {
                i++;
                var l = new List<Func<Node, bool>>();
                while (f[i] == '(') l.Add(Filter(f, ref i));
                r = c == '&' ? (Func<Node, bool>)(n => l.All(p => p(n))) : n => l.Any(p => p(n));
            }
            else if (c == '!')
            {
                i++;
                var p = Filter(f, ref i);
                r = n => !p(n);
            }
            else
            {
                // Items are split at the first '=' and only equality, substring and presence are
                // parsed. Active Directory also takes >=, <=, ~= and extensible matches such as
                // bitwise AND. Here "(a>=5)" becomes an equality test on an attribute named "a>",
                // which matches no node.
                var j = f.IndexOf(')', i);
                var item = f.Substring(i, j - i);
                var e = item.IndexOf('=');
                r = Match(item.Substring(0, e), item.Substring(e + 1));
                i = j;
            }
            i++;
            return r;
        }

        static Func<Node, bool> Match(string a, string v)
        {
            if (v == "*") return n => Strings(n, a).Any();
            string cat;
            if (a.Equals("objectCategory", Ic) && Classes.TryGetValue(v, out cat)) v = cat.Split('/')[1];
            // Each \hh escape becomes one char, and every attribute is compared ignoring case,
            // binary ones included. Active Directory compares octet strings such as objectGUID
            // byte for byte, so an escaped \41 here also matches a stored 0x61 byte.
            var rx = new Regex("^" + string.Join(".*", v.Split('*').Select(p => Regex.Escape(
                Regex.Replace(p, @"\\([0-9a-fA-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString())))) + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return n => Strings(n, a).Any(rx.IsMatch);
        }

        static IEnumerable<string> Strings(Node n, string a)
        {
            foreach (var o in n.Get(a, null) ?? new List<object>())
            {
                var b = o as byte[];
                if (b != null)
                {
                    yield return new string(b.Select(x => (char)x).ToArray());
                    if (a.Equals("objectSid", Ic)) yield return SidString(b);
                }
                else yield return Convert.ToString(o, CultureInfo.InvariantCulture);
                var s = o as string;
                if (s != null && a.Equals("objectCategory", Ic)) yield return s.Substring(3, s.IndexOf(',') - 3);
            }
        }
    }
}

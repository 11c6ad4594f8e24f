// Stand-in for System.DirectoryServices.DirectoryEntry over the ADSI LDAP provider: binding by LDAP://[host/]DN, the
// typed property cache (large integers as IADsLargeInteger objects), children, changes, moves and deletes.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        internal readonly string Host;
        readonly string dn;
        Node node;
        PropertyCollection props;

        public DirectoryEntry(string path)
        {
            var p = path.Substring(path.IndexOf("://", StringComparison.Ordinal) + 3);
            var s = p.IndexOf('/');
            if (s > 0 && p.IndexOf('=', 0, s) < 0)
            {
                Host = p.Substring(0, s);
                p = p.Substring(s + 1);
                if (!Forest.IsServer(Host))
                    throw new COMException("The server is not operational.", unchecked((int)0x8007203A));
            }
            dn = p;
        }

        internal DirectoryEntry(Node n, string host)
        {
            node = n;
            Host = host;
        }

        internal static string MakePath(string host, string dn) => "LDAP://" + (host == null ? "" : host + "/") + dn;
        internal static COMException NoSuchObject() => new COMException("There is no such object on the server.", unchecked((int)0x80072030));

        internal Node N
        {
            get
            {
                if (node == null)
                    node = Forest.Find(dn) ?? throw NoSuchObject();
                return node;
            }
        }

        string Dc => Host?.Split('.')[0];
        public string Path => MakePath(Host, node == null ? dn : node.DN);
        public Guid Guid => new Guid((byte[])Properties["objectGUID"][0]);
        public DirectoryEntries Children => new DirectoryEntries(this);

        public DirectoryEntry Parent
        {
            get
            {
                var d = node == null ? dn : node.DN;
                return new DirectoryEntry(MakePath(Host, d.Substring(d.IndexOf(',') + 1)));
            }
        }

        public PropertyCollection Properties
        {
            get
            {
                if (props == null)
                {
                    var n = N;
                    props = new PropertyCollection();
                    lock (Forest.Sync)
                        Fetch(n.Names);
                }
                return props;
            }
        }

        void Fetch(IEnumerable<string> names)
        {
            lock (Forest.Sync)
                foreach (var a in names)
                    Properties[a].Reset(N.Get(a, Dc));
        }

        /// <summary>Reloads the named attributes, constructed ones (tokenGroups) included.</summary>
        public void RefreshCache(string[] propertyNames) => Fetch(propertyNames);

        public object Invoke(string methodName, params object[] args)
        {
            if (methodName != "GetInfoEx")
                throw new COMException("Unknown name.", unchecked((int)0x80020006));
            Fetch(((object[])args[0]).Cast<string>());
            return null;
        }

        public void CommitChanges()
        {
            lock (Forest.Sync)
                foreach (var kv in Properties.D.Where(kv => kv.Value.Dirty))
                {
                    N.A[kv.Key] = kv.Value.Raw();
                    kv.Value.Dirty = false;
                }
        }

        public void DeleteTree()
        {
            lock (Forest.Sync)
                if (N.Parent == null) Forest.Roots.Remove(N);
                else N.Parent.Kids.Remove(N);
        }

        public void MoveTo(DirectoryEntry newParent)
        {
            lock (Forest.Sync)
            {
                var target = newParent.N;
                N.Parent.Kids.Remove(N);
                target.Kids.Add(N);
                N.Parent = target;
            }
        }

        public void Dispose() { }
    }

    public class DirectoryEntries : IEnumerable
    {
        readonly DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry parent) { this.parent = parent; }

        /// <summary>The child with that RDN, e.g. "CN=msmq"; COMException 0x80072030 when there is none.</summary>
        public DirectoryEntry Find(string name)
        {
            lock (Forest.Sync)
            {
                var c = parent.N.Kids.FirstOrDefault(k => string.Equals(k.Rdn, name, StringComparison.OrdinalIgnoreCase));
                return new DirectoryEntry(c ?? throw DirectoryEntry.NoSuchObject(), parent.Host);
            }
        }

        public void Remove(DirectoryEntry entry)
        {
            lock (Forest.Sync)
            {
                if (entry.N.Kids.Count > 0)
                    throw new COMException("The directory service can perform the requested operation only on a leaf object.", unchecked((int)0x80072015));
                parent.N.Kids.Remove(entry.N);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (Forest.Sync)
                return parent.N.Kids.Select(k => new DirectoryEntry(k, parent.Host)).ToList().GetEnumerator();
        }
    }

    public class PropertyCollection
    {
        internal readonly Dictionary<string, PropertyValueCollection> D = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                PropertyValueCollection v;
                if (!D.TryGetValue(propertyName, out v))
                    D[propertyName] = v = new PropertyValueCollection();
                return v;
            }
        }

        public bool Contains(string propertyName)
        {
            PropertyValueCollection v;
            return D.TryGetValue(propertyName, out v) && v.Count > 0;
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        readonly List<object> values = new List<object>();
        internal bool Dirty;

        public int Count => values.Count;
        public object this[int index] => Wrap(values[index]);

        /// <summary>Null with no value, the value with one, an object[] with several; setting replaces them all.</summary>
        public object Value
        {
            get { return values.Count == 0 ? null : values.Count == 1 ? Wrap(values[0]) : values.Select(Wrap).ToArray(); }
            set
            {
                values.Clear();
                if (value is object[]) values.AddRange((object[])value);
                else if (value != null) values.Add(value);
                Dirty = true;
            }
        }

        public IEnumerator GetEnumerator() => values.Select(Wrap).ToList().GetEnumerator();

        internal void Reset(List<object> v)
        {
            values.Clear();
            if (v != null) values.AddRange(v);
            Dirty = false;
        }

        internal List<object> Raw() => values.Select(v =>
            RemotingServices.IsTransparentProxy(v) && RemotingServices.GetRealProxy(v) is LargeInteger ? ((LargeInteger)RemotingServices.GetRealProxy(v)).Value : v).ToList();

        static object Wrap(object v) => v is long ? new LargeInteger((long)v).GetTransparentProxy() : v;
    }

    /// <summary>
    /// Stands in for the ADsLargeInteger COM object: a proxy that casts to any interface carrying the IID of
    /// IADsLargeInteger and answers its HighPart and LowPart.
    /// </summary>
    internal sealed class LargeInteger : RealProxy, IRemotingTypeInfo
    {
        static readonly Guid Iid = new Guid("9068270b-0939-11d1-8be1-00c04fd8d503");
        public long Value;

        public LargeInteger(long value) : base(typeof(MarshalByRefObject)) { Value = value; }

        public string TypeName { get; set; }
        public bool CanCastTo(Type fromType, object o) => fromType.GUID == Iid;

        public override IMessage Invoke(IMessage msg)
        {
            var m = (IMethodCallMessage)msg;
            object r;
            switch (m.MethodName)
            {
                case "get_HighPart": r = (int)(Value >> 32); break;
                case "get_LowPart": r = (int)Value; break;
                case "ToString": r = Value.ToString(); break;
                default: throw new NotSupportedException(m.MethodName);
            }
            return new ReturnMessage(r, null, 0, m.LogicalCallContext, m);
        }
    }
}

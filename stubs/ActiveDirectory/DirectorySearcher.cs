// Stand-in for System.DirectoryServices.DirectorySearcher and its results: LDAP filter searches of the sample forest
// (Forest.cs), by default over the whole domain of this computer.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace System.DirectoryServices
{
    public enum SearchScope { Base, OneLevel, Subtree }

    public class DirectorySearcher : IDisposable
    {
        public DirectorySearcher() { }
        public DirectorySearcher(string filter) { Filter = filter; }
        public DirectorySearcher(DirectoryEntry searchRoot) { SearchRoot = searchRoot; }

        public string Filter { get; set; } = "(objectClass=*)";
        /// <summary>
        /// PropertiesToLoad is never read in this stub, and SearchResult has no Properties; in .NET
        /// it limits which attributes each result's Properties holds.
        /// </summary>
        public StringCollection PropertiesToLoad { get; } = new StringCollection();
        public DirectoryEntry SearchRoot { get; set; }
        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;

        public SearchResult FindOne() => Find().FirstOrDefault();
        public SearchResultCollection FindAll() => new SearchResultCollection(Find());

        List<SearchResult> Find()
        {
            var root = SearchRoot ?? new DirectoryEntry("LDAP://" + Forest.DefaultNamingContext);
            var f = Filter.StartsWith("(") ? Filter : "(" + Filter + ")";
            var i = 0;
            var match = Forest.Filter(f, ref i);
            lock (Forest.Sync)
            {
                var n = root.N;
                var scope = SearchScope == SearchScope.Base ? new[] { n } : SearchScope == SearchScope.OneLevel ? n.Kids : n.All();
                return scope.Where(match).Select(x => new SearchResult(x, root.Host)).ToList();
            }
        }

        public void Dispose() { }
    }

    public class SearchResult
    {
        readonly Node node;
        readonly string host;

        internal SearchResult(Node node, string host)
        {
            this.node = node;
            this.host = host;
        }

        public string Path => DirectoryEntry.MakePath(host, node.DN);
        public DirectoryEntry GetDirectoryEntry() => new DirectoryEntry(node, host);
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        readonly List<SearchResult> results;

        internal SearchResultCollection(List<SearchResult> results) { this.results = results; }

        public int Count => results.Count;
        public SearchResult this[int index] => results[index];
        public IEnumerator GetEnumerator() => results.GetEnumerator();
        public void Dispose() { }
    }
}

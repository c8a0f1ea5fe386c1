// Stand-in for Microsoft.Web.Administration (IIS): ServerManager, Site, Binding. IIS's configuration is kept in this
// process: a ServerManager reads the committed sites when made and writes its changes back on CommitChanges. A site
// stands as the installer leaves it: asked for by name, it is there with its http binding on port 80.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager
    {
        static readonly Dictionary<string, List<Binding>> committed = new Dictionary<string, List<Binding>>();

        public ServerManager()
        {
            lock (committed)
                Sites = new SiteCollection(committed.ToDictionary(s => s.Key, s => new Site(s.Key, s.Value)));
        }

        public SiteCollection Sites { get; private set; }

        public void CommitChanges()
        {
            lock (committed)
                foreach (var site in Sites.All)
                    committed[site.Name] = site.Bindings.ToList();
        }
    }

    public class SiteCollection
    {
        readonly Dictionary<string, Site> sites;

        internal SiteCollection(Dictionary<string, Site> sites) { this.sites = sites; }

        internal IEnumerable<Site> All { get { return sites.Values; } }

        public Site this[string name]
        {
            get
            {
                Site site;
                if (!sites.TryGetValue(name, out site))
                    sites[name] = site = new Site(name, new[] { new Binding("http", "*:80:", null, null) });
                return site;
            }
        }
    }

    public class Site
    {
        internal Site(string name, IEnumerable<Binding> bindings)
        {
            Name = name;
            Bindings = new BindingCollection(bindings);
        }

        public string Name { get; private set; }

        public BindingCollection Bindings { get; private set; }
    }

    public class BindingCollection : IEnumerable<Binding>
    {
        readonly List<Binding> bindings;

        internal BindingCollection(IEnumerable<Binding> bindings) { this.bindings = bindings.ToList(); }

        public int Count { get { return bindings.Count; } }

        public Binding this[int index] { get { return bindings[index]; } }

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            var binding = new Binding(bindingProtocol, bindingInformation, null, null);
            bindings.Add(binding);
            return binding;
        }

        // an https binding to the certificate of that hash in that store
        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            var binding = new Binding("https", bindingInformation, certificateHash, certificateStoreName);
            bindings.Add(binding);
            return binding;
        }

        public void Remove(Binding element) { bindings.Remove(element); }

        public IEnumerator<Binding> GetEnumerator() { return bindings.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Binding
    {
        internal Binding(string protocol, string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            Protocol = protocol;
            BindingInformation = bindingInformation;
            CertificateHash = certificateHash;
            CertificateStoreName = certificateStoreName;
        }

        public string Protocol { get; private set; }

        public string BindingInformation { get; private set; }

        public byte[] CertificateHash { get; private set; }

        public string CertificateStoreName { get; private set; }
    }
}

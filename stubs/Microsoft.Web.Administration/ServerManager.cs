// Stand-in for IIS's Microsoft.Web.Administration, which NuGet does not serve (IIS is a host, not
// rebuilt). Holds the members the project calls: ServerManager (WorkerProcesses, Sites), WorkerProcess
// (ProcessId, AppPoolName), Site (Bindings, Applications), Binding (EndPoint), Application
// (ApplicationPoolName). Sites, their bindings and their applications' pools are read from
// IIS's applicationHost.config when this machine has one; worker processes are only known to IIS's
// runtime, so none are listed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private static readonly string ApplicationHostConfig = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv", "config", "applicationHost.config");

        public ServerManager()
        {
            WorkerProcesses = new WorkerProcessCollection();
            Sites = new SiteCollection(ReadSites());
        }

        public WorkerProcessCollection WorkerProcesses { get; private set; }

        public SiteCollection Sites { get; private set; }

        private static IEnumerable<Site> ReadSites()
        {
            if (!File.Exists(ApplicationHostConfig))
                return Enumerable.Empty<Site>();
            return XDocument.Load(ApplicationHostConfig).Descendants("sites").Elements("site")
                .Select(site => new Site((string)site.Attribute("name"),
                    site.Descendants("binding").Select(b => Binding.Parse((string)b.Attribute("bindingInformation"))).Where(b => b != null),
                    site.Elements("application").Select(a => new Application((string)a.Attribute("applicationPool") ?? DefaultPool(site)))))
                .ToList();
        }

        // An application without its own pool runs in the site's default pool, else the sites' one, else IIS's.
        private static string DefaultPool(XElement site)
        {
            return (string)site.Element("applicationDefaults")?.Attribute("applicationPool")
                   ?? (string)site.Parent.Element("applicationDefaults")?.Attribute("applicationPool")
                   ?? "DefaultAppPool";
        }

        public void Dispose()
        {
        }
    }

    public sealed class WorkerProcess
    {
        public int ProcessId { get; internal set; }

        public string AppPoolName { get; internal set; }
    }

    public sealed class WorkerProcessCollection : List<WorkerProcess>
    {
    }

    public sealed class Site
    {
        internal Site(string name, IEnumerable<Binding> bindings, IEnumerable<Application> applications)
        {
            Name = name;
            Bindings = new BindingCollection();
            Bindings.AddRange(bindings);
            Applications = new ApplicationCollection();
            Applications.AddRange(applications);
        }

        public string Name { get; private set; }

        public BindingCollection Bindings { get; private set; }

        public ApplicationCollection Applications { get; private set; }
    }

    public sealed class Application
    {
        internal Application(string applicationPoolName)
        {
            ApplicationPoolName = applicationPoolName;
        }

        public string ApplicationPoolName { get; private set; }
    }

    public sealed class ApplicationCollection : List<Application>
    {
    }

    public sealed class SiteCollection : List<Site>
    {
        internal SiteCollection(IEnumerable<Site> sites) : base(sites)
        {
        }

        public Site this[string name] => this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public sealed class Binding
    {
        public IPEndPoint EndPoint { get; private set; }

        // bindingInformation is "address:port:host", address "*" for any.
        internal static Binding Parse(string bindingInformation)
        {
            var parts = (bindingInformation ?? string.Empty).Split(':');
            int port;
            if (parts.Length < 2 || !int.TryParse(parts[1], out port))
                return null;
            IPAddress address;
            if (parts[0] == "*" || parts[0].Length == 0 || !IPAddress.TryParse(parts[0], out address))
                address = IPAddress.Any;
            return new Binding { EndPoint = new IPEndPoint(address, port) };
        }
    }

    public sealed class BindingCollection : List<Binding>
    {
    }
}

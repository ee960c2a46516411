using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace Program.Tests.Jobs
{
    // The online service's stand-in (stubs/OnlineService) on a port of the test's own, its state folder written by seed; a started
    // program reaches it through the endpoint redirects of its data folder (ExternalEndPointsMap.json, written by Prepare).
    public sealed class OnlineStandIn : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("online").FullName;
        public readonly string Url;
        readonly OnlineService.Service _service;

        public OnlineStandIn(Action<string> seed)
        {
            seed(Folder);
            // A free port, asked again when another process took it between the probe and the start.
            for (int attempt = 1; _service == null; attempt++) {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                try { _service = OnlineService.Service.Start(port, Folder); }
                catch (HttpListenerException) when (attempt < 5) { }
            }
            Url = _service.BaseUrl;
        }

        // Into the program's data folder: the redirect of the shipped address to this stand-in.
        public void Prepare(string dir) => File.WriteAllText(Path.Combine(dir, "persistent", "ExternalEndPointsMap.json"),
            $@"{{""EndPoints"": [{{""OriginalUri"": ""http://127.0.0.1:5080"", ""RedirectUri"": ""{Url.TrimEnd('/')}""}}]}}");

        public JArray Read(string name) => JArray.Parse(File.ReadAllText(Path.Combine(Folder, name)));

        public void Dispose()
        {
            _service.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}

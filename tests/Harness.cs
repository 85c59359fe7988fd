/*
 * Gives each test a fresh temporary root, opens the Windows host state in its host folder and
 * starts a DocumentServer on the service folder at a loopback port, publishing its address in
 * SERVICE_URI. Serve writes path.json under that service folder, Served reads such a file back,
 * and Dispose stops the server and deletes the root. Host state and SERVICE_URI are process-wide,
 * which is why test parallelization is turned off for the assembly.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DocumentService;
using Windows;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets a new host data folder and a document service on a free port of 127.0.0.1.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid().ToString("N"));
        private readonly DocumentServer _server;

        protected Harness()
        {
            // Open always replaces the host state, so a test never sees registrations, toasts or
            // settings left by an earlier test.
            Host.Open(Path.Combine(_root, "host"));
            // Port 0 lets the system choose a free port; the probe is stopped so the server can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _server = new DocumentServer(Path.Combine(_root, "service"), port);
            Environment.SetEnvironmentVariable("SERVICE_URI", _server.Uri);
        }

        protected void Serve(string path, string json)
        {
            var file = Path.Combine(_root, "service", path + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
        }

        protected string Served(string path) => File.ReadAllText(Path.Combine(_root, "service", path + ".json"));

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
        }
    }
}

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, which SERVER_URL names before the app reads it.
    /// Start gives it fresh seed data.
    /// </summary>
    static class TestServer
    {
        static readonly int port = FreePort();
        static WebApplication app;

        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("SERVER_URL", $"http://127.0.0.1:{port}");
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>Starts it with fresh seed data, changed by edit first.</summary>
        public static void Start(Action<Server.SeedData> edit = null)
        {
            Stop();
            string file = null;
            if (edit != null)
            {
                var data = JsonConvert.DeserializeObject<Server.SeedData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
                edit(data);
                File.WriteAllText(file = Path.GetTempFileName(), JsonConvert.SerializeObject(data));
            }
            app = Server.ServerStub.Build(port, file);
            app.StartAsync().GetAwaiter().GetResult();
        }

        public static void Stop()
        {
            app?.StopAsync().GetAwaiter().GetResult();
            app?.DisposeAsync().AsTask().GetAwaiter().GetResult();
            app = null;
        }
    }
}

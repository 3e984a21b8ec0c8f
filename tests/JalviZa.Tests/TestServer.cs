using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace JalviZa.Tests
{
    /// <summary>
    /// The library server replacement, started by the tests on free loopback ports. The app's classes
    /// in this process take their root from JALVIZA_API_ROOT, set before any of them is used.
    /// </summary>
    static class TestServer
    {
        public static readonly int InProcessPort = FreePort();

        public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "Data");

        [ModuleInitializer]
        internal static void PointTheAppHere() => Environment.SetEnvironmentVariable("JALVIZA_API_ROOT", "http://127.0.0.1:" + InProcessPort + "/");

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A fresh server for the app's classes in this process.</summary>
        public static LibraryServer.Server ForThisProcess() => LibraryServer.Server.Start(InProcessPort, DataFolder);

        /// <summary>A fresh server on its own port, for an app started as a process.</summary>
        public static LibraryServer.Server ForAnApp() => LibraryServer.Server.Start(FreePort(), DataFolder);
    }
}

// Working replacement of the library's REST server (not its code): started with
// `dotnet run --project stubs/LibraryServer [-- --port 5080] [--data FOLDER]`, on 127.0.0.1 only.
using System;
using System.IO;

namespace LibraryServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            string data = Path.Combine(AppContext.BaseDirectory, "Data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else throw new ArgumentException("Options: --port N, --data FOLDER");
            }
            Server server = Server.Start(port, data);
            Console.WriteLine("Library server on " + server.Root + " with the data in " + Path.GetFullPath(data));
            server.WaitForShutdown();
        }
    }
}

// Stands in for the game server: starts it on 127.0.0.1 at the port given (`dotnet run --project stubs/GameServer -- <port>`).
using System;
using System.Threading;

namespace StandIn.GameServer
{
    static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4360;
            var server = new Server();
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.Address + " (Ctrl+C stops it)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
        }
    }
}

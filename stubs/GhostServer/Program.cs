// Stand-in for the ghost-share game server: the console program; port from the first argument (default 8765).
using System;
using System.Threading;

namespace GhostServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8765;
            if (args.Length > 0 && !int.TryParse(args[0], out port)) { Console.Error.WriteLine("usage: GhostServer [port]"); return 2; }
            var server = new GhostShareServer(Console.WriteLine);
            server.Start(port);
            Console.WriteLine("Ghost-share server at " + server.BaseUrl + GhostShareServer.GhostPath + " (close stdin or Ctrl-C to stop)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();
            server.Stop();
            Console.WriteLine("stopped");
            return 0;
        }
    }
}

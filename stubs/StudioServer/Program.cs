// Starts the studio server stand-in: StudioServer.exe <prefix> <contentFolder>, e.g. http://127.0.0.1:5080/ ./content
using System;
using System.Threading;

namespace StudioServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: StudioServer.exe <prefix> <contentFolder>");
                return 1;
            }
            var server = new Server(args[0], args[1]);
            server.Start();
            Console.WriteLine("Listening on " + args[0] + " (Enter stops)");
            // Without a console input (ReadLine gives null) it runs until killed.
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}

// Stand-in API server on its own: dotnet run --project stubs/ApiServer -- [--port N] [--seed path]
// prints the base URL and serves until Ctrl+C or until standard input closes.
using System;
using System.Threading;

namespace ApiStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 0;
            string seed = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--seed") seed = args[++i];
            }
            using var server = ApiServer.Start(seed, port);
            Console.WriteLine(server.BaseUrl);
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } done.Set(); }) { IsBackground = true }.Start();
            done.Wait();
        }
    }
}

// Stand-in for the online service (accounts, gallery, catalog, sets, prices, content): started as `OnlineService <port> <state folder>`.
using System;
using System.Threading;

namespace OnlineService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: OnlineService <port on 127.0.0.1> <state folder>");
                return 2;
            }
            using var service = Service.Start(port, args[1]);
            Console.WriteLine($"OnlineService: listening on {service.BaseUrl}, state in {args[1]}");
            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (_, _) => quit.Set();
            quit.Wait();
            return 0;
        }
    }
}

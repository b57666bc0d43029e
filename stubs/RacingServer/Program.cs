// Stand-in for the racing data server: the console program that hosts it until Ctrl+C or the end of standard input.
using System;
using System.Threading;

namespace RacingServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
			using (RacingServerHost host = RacingServerHost.Start(port))
			{
				if (args.Length > 1)
					host.SetLatestClientVersion(args[1]); // the latest client version ServerInfo names, e.g. 1.2.0: the app offers an update
				Console.WriteLine("RacingServer listening on " + host.Url);
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
				stop.Wait();
			}
			return 0;
		}
	}
}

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
			DateTime today = DateTime.UtcNow.Date;
			using (RacingServerHost host = RacingServerHost.Start(port))
			{
				if (args.Length > 1)
					host.SetLatestClientVersion(args[1]); // the latest client version ServerInfo names, e.g. 1.2.0: the app offers an update
				Console.WriteLine("RacingServer listening on " + host.Url);
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) Clock(host, today, line); stop.Set(); }) { IsBackground = true }.Start();
				stop.Wait();
			}
			return 0;
		}

		// "clock <day> <HH:mm>" stops the server's clock at that UTC time of a day counted as meetings.json counts them;
		// "clock" alone starts the real clock again.
		static void Clock(RacingServerHost host, DateTime today, string line)
		{
			string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0] != "clock")
				return;
			DateTime? at = parts.Length > 2 ? today.AddDays(int.Parse(parts[1])) + TimeSpan.Parse(parts[2]) : (DateTime?)null;
			host.UtcNow = () => at ?? DateTime.UtcNow;
			Console.WriteLine("clock " + host.UtcNow().ToString("u"));
		}
	}
}

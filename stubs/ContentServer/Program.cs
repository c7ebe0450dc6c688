// Stand-in for the content server's process: starts ContentServerHost on loopback (port from the first argument) and runs until killed.
using System;
using System.Threading;

namespace ContentServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string prefix = ContentServerHost.DefaultPrefix;
			if (args.Length > 0)
			{
				int port;
				if (!int.TryParse(args[0], out port) || port < 1 || port > 65535)
				{
					Console.Error.WriteLine("usage: ContentServer [port]");
					return 2;
				}
				prefix = "http://127.0.0.1:" + port + "/";
			}
			new ContentServerHost().Start(prefix);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}

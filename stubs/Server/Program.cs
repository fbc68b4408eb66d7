// Stand-in for the servers the app calls: starts the stub server on 127.0.0.1 at the port given (default 5080).
using System;
using System.Threading;

namespace VELSARA.Server
{
	static class Program
	{
		static void Main (string[] args)
		{
			int port = args.Length > 0 ? int.Parse (args[0]) : 5080;
			var server = StubServer.Start (port);
			Console.WriteLine ("Server stand-in listening on " + server.Url);
			Thread.Sleep (Timeout.Infinite);
		}
	}
}

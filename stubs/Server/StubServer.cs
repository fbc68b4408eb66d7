// Stand-in for the servers the app calls: a small HTTP service on 127.0.0.1 that keeps what it is sent in memory.
// Each server's endpoints are in a file of their own that registers them with Map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VELSARA.Server
{
	public class StubServer
	{
		public delegate object Handler (JObject body, Func<string, string> query);

		/// <summary>Thrown by a handler to answer with an error status and message.</summary>
		public class Refused : Exception
		{
			public int Status { get; private set; }
			public Refused (int status, string message) : base (message) { Status = status; }
		}

		readonly HttpListener listener = new HttpListener ();
		readonly Dictionary<string, Handler> routes = new Dictionary<string, Handler> ();
		readonly object gate = new object ();

		public string Url { get; private set; }

		public StubServer (int port)
		{
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add (Url + "/");
			Proxy.Map (this);
			Translations.Map (this);
			Registration.Map (this);
			Directions.Map (this);
			Newsletter.Map (this);
			Videos.Map (this);
		}

		/// <summary>Starts a server on the port given (0: a free one) and returns it.</summary>
		public static StubServer Start (int port)
		{
			if (port == 0) {
				var probe = new System.Net.Sockets.TcpListener (IPAddress.Loopback, 0);
				probe.Start ();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop ();
			}
			var server = new StubServer (port);
			server.listener.Start ();
			new Thread (server.Serve) { IsBackground = true }.Start ();
			return server;
		}

		public void Stop ()
		{
			listener.Close ();
		}

		public void Map (string method, string path, Handler handler)
		{
			routes[method + " " + path] = handler;
		}

		void Serve ()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try {
					context = listener.GetContext ();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem (_ => Answer (context));
			}
		}

		void Answer (HttpListenerContext context)
		{
			var request = context.Request;
			int status = 200;
			object result;
			try {
				Handler handler;
				if (!routes.TryGetValue (request.HttpMethod + " " + request.Url.AbsolutePath, out handler))
					throw new Refused (404, "no such endpoint");
				string text;
				using (var reader = new StreamReader (request.InputStream, Encoding.UTF8))
					text = reader.ReadToEnd ();
				var body = string.IsNullOrWhiteSpace (text) ? new JObject () : JObject.Parse (text);
				lock (gate)
					result = handler (body, name => request.QueryString[name]);
			} catch (Refused e) {
				status = e.Status;
				result = new { error = e.Message };
			} catch (Exception e) {
				status = 400;
				result = new { error = e.Message };
			}
			var bytes = Encoding.UTF8.GetBytes (JsonConvert.SerializeObject (result));
			try {
				context.Response.StatusCode = status;
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write (bytes, 0, bytes.Length);
				context.Response.Close ();
			} catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException) {
				// The server was stopped, or the client went away, before the answer was out.
				Console.WriteLine ("Answer to " + request.Url.AbsolutePath + " not sent: " + e.Message);
			}
		}
	}
}

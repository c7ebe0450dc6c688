// Stand-in for the content server that ImageMapManager posts to: answers action=GetFile for a content file held beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ContentServer
{
	public sealed class ContentServerHost
	{
		public const string DefaultPrefix = "http://127.0.0.1:8765/";

		private HttpListener listener;

		public string ContentFolder { get; }
		public string Prefix { get; private set; }
		public Action<string> Log { get; set; } = Console.WriteLine;

		// contentFolder defaults to the "content" folder beside this assembly.
		public ContentServerHost(string contentFolder = null)
		{
			ContentFolder = contentFolder ?? Path.Combine(Path.GetDirectoryName(typeof(ContentServerHost).Assembly.Location), "content");
		}

		public void Start(string prefix)
		{
			if (listener != null) throw new InvalidOperationException("already started on " + Prefix);
			Prefix = prefix;
			listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Log("[content-server] listening on " + prefix + ", content in " + ContentFolder);
			HttpListener l = listener;
			Task.Run(() => Serve(l));
		}

		public void Stop()
		{
			if (listener == null) return;
			listener.Close();
			listener = null;
			Log("[content-server] stopped");
		}

		private async Task Serve(HttpListener l)
		{
			while (l.IsListening)
			{
				HttpListenerContext context;
				try { context = await l.GetContextAsync(); }
				catch (Exception) { return; } // closed
				try { Handle(context); }
				catch (Exception e) { Log("[content-server] error: " + e.Message); }
				finally { context.Response.Close(); }
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest req = context.Request;
			Dictionary<string, string> form = ReadForm(req);
			string action = Field(form, "action"), file = Field(form, "qsimd"), hash = Field(form, "hash");
			Log(string.Format("[content-server] {0} {1} action={2} qsimd={3} hash={4}", req.HttpMethod, req.Url.AbsolutePath, action, file, hash == "" ? "(none)" : hash));

			if (req.HttpMethod != "POST") { Reply(context, 405, "POST only"); return; }
			if (action != "GetFile") { Reply(context, 400, "unknown action '" + action + "'"); return; }
			string path = Regex.IsMatch(file, "^[A-Za-z0-9_.-]+$") && !file.Contains("..") ? Path.Combine(ContentFolder, file + ".txt") : null;
			if (path == null || !File.Exists(path)) { Reply(context, 404, "no content file '" + file + "'"); return; }

			byte[] content;
			try { content = ContentDescription.Load(path); }
			catch (FormatException e) { Reply(context, 500, file + ".txt " + e.Message); return; }
			byte[] body = ContentDescription.Answer(content, hash);
			context.Response.ContentType = "application/octet-stream";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			Log(body[0] == 0
				? "[content-server] 200: hash matches, client keeps its cache"
				: string.Format("[content-server] 200: new content, hash {0}, {1} bytes", ContentDescription.Hash(content), body.Length));
		}

		private void Reply(HttpListenerContext context, int status, string message)
		{
			byte[] body = Encoding.UTF8.GetBytes(message);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			Log("[content-server] " + status + ": " + message);
		}

		private static string Field(Dictionary<string, string> form, string name)
		{
			string v;
			return form.TryGetValue(name, out v) ? v : "";
		}

		// Reads url-encoded or multipart form fields (and any in the query string).
		private static Dictionary<string, string> ReadForm(HttpListenerRequest req)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			AddUrlEncoded(form, req.Url.Query.TrimStart('?'));
			if (!req.HasEntityBody) return form;
			string body;
			using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
			string type = req.ContentType ?? "";
			Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
			if (type.StartsWith("multipart/form-data") && boundary.Success)
			{
				foreach (string part in body.Split("--" + boundary.Groups[1].Value))
				{
					int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
					Match name = Regex.Match(part, "name=\"([^\"]*)\"");
					if (split < 0 || !name.Success) continue;
					string value = part.Substring(split + 4);
					if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
					form[name.Groups[1].Value] = value;
				}
			}
			else
				AddUrlEncoded(form, body);
			return form;
		}

		private static void AddUrlEncoded(Dictionary<string, string> form, string text)
		{
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
				form[key] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
		}
	}
}

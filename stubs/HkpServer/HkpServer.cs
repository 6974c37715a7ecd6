// Stand-in for an HKP key server (the protocol of public OpenPGP key servers), on loopback only.
// /pks/add (POST, form field keytext), /pks/lookup op=get and op=index (options=mr); the keys are kept
// as armored files in a folder and parsed with BouncyCastle. Each request line is printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace HkpServer
{
	public class KeyServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly string _folder;

		public KeyServer(int port, string folder)
		{
			_folder = folder;
			Directory.CreateDirectory(folder);
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			_listener.BeginGetContext(OnRequest, null);
		}

		public static void Main(string[] args)
		{
			using (new KeyServer(int.Parse(args[0]), args[1]))
			{
				Console.WriteLine("HKP server on http://127.0.0.1:" + args[0] + "/, keys in " + args[1] + "; Enter stops it");
				Console.ReadLine();
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private void OnRequest(IAsyncResult ar)
		{
			HttpListenerContext context;
			try
			{
				context = _listener.EndGetContext(ar);
				_listener.BeginGetContext(OnRequest, null);
			}
			catch (Exception) { return; }
			var request = context.Request;
			Console.WriteLine(request.HttpMethod + " " + request.RawUrl);
			int status = 200;
			string type = "text/plain", body;
			try
			{
				var path = request.Url.AbsolutePath;
				if (path == "/pks/add" && request.HttpMethod == "POST")
				{
					string form;
					using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) form = reader.ReadToEnd();
					body = Add(HttpUtility.ParseQueryString(form)["keytext"]);
					type = "application/json";
				}
				else if (path == "/pks/lookup")
				{
					var query = request.QueryString;
					var found = Find(query["search"] ?? "");
					if (found.Count == 0) { status = 404; body = "No keys found"; }
					else if (query["op"] == "get") { body = Armor(found); type = "application/pgp-keys"; }
					else if (query["op"] == "index") body = Index(found);
					else { status = 501; body = "Not implemented"; }
				}
				else { status = 404; body = "Not found"; }
			}
			catch (Exception ex) { status = 400; body = ex.Message; }
			var bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private string Add(string keyText)
		{
			var inserted = new List<string>();
			var updated = new List<string>();
			var bundle = new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(new MemoryStream(Encoding.UTF8.GetBytes(keyText))));
			foreach (PgpPublicKeyRing ring in bundle.GetKeyRings())
			{
				var fingerprint = Hex(ring.GetPublicKey().GetFingerprint());
				var file = Path.Combine(_folder, fingerprint + ".asc");
				(File.Exists(file) ? updated : inserted).Add(fingerprint);
				// An upload replaces the stored file for that fingerprint whole, whereas key
				// servers merge new user IDs, signatures and subkeys into the key they already
				// hold.
				File.WriteAllText(file, Armor(new List<PgpPublicKeyRing> { ring }));
			}
			return "{\"inserted\":[" + Quote(inserted) + "],\"updated\":[" + Quote(updated) + "],\"ignored\":[]}";
		}

		private List<PgpPublicKeyRing> Find(string search)
		{
			var result = new List<PgpPublicKeyRing>();
			bool byId = search.StartsWith("0x", StringComparison.OrdinalIgnoreCase);
			var id = byId ? search.Substring(2).ToUpperInvariant() : null;
			foreach (var file in Directory.GetFiles(_folder, "*.asc"))
			{
				PgpPublicKeyRing ring;
				using (var stream = PgpUtilities.GetDecoderStream(File.OpenRead(file))) ring = new PgpPublicKeyRing(stream);
				var keys = ring.GetPublicKeys().ToList();
				if (byId ? keys.Any(k => Hex(k.GetFingerprint()).EndsWith(id))
					: ring.GetPublicKey().GetUserIds().Any(u => u.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
					result.Add(ring);
			}
			return result;
		}

		/// <summary>
		/// Always gives the machine-readable listing, whether or not options=mr was sent; other
		/// options, such as exact or fingerprint, are not read.
		/// </summary>
		private static string Index(List<PgpPublicKeyRing> rings)
		{
			var sb = new StringBuilder("info:1:" + rings.Count + "\n");
			foreach (var ring in rings)
			{
				var key = ring.GetPublicKey();
				var created = Seconds(key.CreationTime);
				var expires = key.GetValidSeconds() > 0 ? (created + key.GetValidSeconds()).ToString() : "";
				var flags = key.IsRevoked() ? "r" : "";
				sb.Append("pub:" + Hex(key.GetFingerprint()) + ":" + (int)key.Algorithm + ":" + key.BitStrength + ":" + created + ":" + expires + ":" + flags + "\n");
				// Each uid line repeats the primary key's creation and expiry times rather than
				// those of the user ID's own self-signature.
				foreach (var uid in key.GetUserIds())
					sb.Append("uid:" + Escape(uid) + ":" + created + ":" + expires + ":" + flags + "\n");
			}
			return sb.ToString();
		}

		private static string Armor(List<PgpPublicKeyRing> rings)
		{
			var output = new MemoryStream();
			using (var armored = new ArmoredOutputStream(output))
				foreach (var ring in rings) ring.Encode(armored);
			return Encoding.ASCII.GetString(output.ToArray());
		}

		private static long Seconds(DateTime time)
		{
			return (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		private static string Hex(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace("-", "");
		}

		private static string Escape(string text)
		{
			return string.Concat(Encoding.UTF8.GetBytes(text).Select(b => b == ':' || b == '%' || b < 32 || b > 126 ? "%" + b.ToString("X2") : ((char)b).ToString()));
		}

		private static string Quote(List<string> values)
		{
			return string.Join(",", values.Select(v => "\"" + v + "\""));
		}
	}
}

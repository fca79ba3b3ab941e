// Stand-in of the game's online server (see README): the HTTP side. POST of JSON under the
// service's ".svc/" path, answers in the shapes src/RemoteServerAPI.cs parses through LitJson
// (public fields by name, byte[] as Base64, enums and longs as numbers), errors as an HTTP status
// with the ASFERRORCODE header (src/ASFRequestHandler.cs).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// Listens on 127.0.0.1, reads each request's JSON body and hands it to the handshake or session routes.
	/// Requests are answered one at a time, in the order they arrive, as the client sends them.
	/// </summary>
	public sealed class Server
	{
		private const string c_ServiceSegment = ".svc/";

		private static readonly JsonSerializerOptions s_JsonOptions = new JsonSerializerOptions { IncludeFields = true };

		private readonly HttpListener m_Listener = new HttpListener();
		private readonly int m_Port;
		private readonly Handshake m_Handshake;
		private readonly SessionRoutes m_SessionRoutes;
		private Thread m_Thread;

		public Server(int a_Port)
		{
			m_Port = a_Port;
			m_Listener.Prefixes.Add(BaseURL);
			m_Handshake = new Handshake(BaseURL);
			m_SessionRoutes = new SessionRoutes(m_Handshake);
		}

		/// <summary>The address the game's --server argument takes.</summary>
		public string BaseURL
		{
			get { return "http://127.0.0.1:" + m_Port + "/"; }
		}

		public void Start()
		{
			m_Listener.Start();
			m_Thread = new Thread(Run);
			m_Thread.IsBackground = true;
			m_Thread.Start();
		}

		/// <summary>Blocks until the server stops.</summary>
		public void Wait()
		{
			m_Thread.Join();
		}

		public void Stop()
		{
			m_Listener.Close();
			m_Thread.Join();
		}

		private void Run()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_Listener.GetContext();
				}
				catch (Exception)
				{
					// The listener was closed.
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Console.WriteLine("GameServer: " + e.GetType().Name + ": " + e.Message);
				}
			}
		}

		private void Answer(HttpListenerContext a_Context)
		{
			HttpListenerRequest request = a_Context.Request;
			HttpListenerResponse response = a_Context.Response;
			string path = request.Url.AbsolutePath.TrimStart('/');
			int service = path.IndexOf(c_ServiceSegment, StringComparison.Ordinal);
			string route = service < 0 ? null : path.Substring(service + c_ServiceSegment.Length);

			byte[] body;
			using (MemoryStream stream = new MemoryStream())
			{
				request.InputStream.CopyTo(stream);
				body = stream.ToArray();
			}

			int status = 200;
			byte[] reply = new byte[0];
			try
			{
				if (route == null || request.HttpMethod != "POST")
				{
					throw new ServerErrorException(ErrorCode.NotFound);
				}
				Request input = Request.Parse(body);
				object result;
				if (route.StartsWith("Client/", StringComparison.Ordinal))
				{
					result = m_Handshake.Answer(route, input);
				}
				else if (route.StartsWith("Session/", StringComparison.Ordinal) || route.StartsWith("Debug/", StringComparison.Ordinal))
				{
					ClientRecord client = m_Handshake.CheckSessionSignature(request.Headers["Authorization"], body);
					input.CheckVersion();
					result = m_SessionRoutes.Answer(route, input, client);
				}
				else
				{
					throw new ServerErrorException(ErrorCode.NotFound);
				}
				reply = Encoding.ASCII.GetBytes(JsonSerializer.Serialize(result ?? new object(), s_JsonOptions));
				response.ContentType = "application/json";
			}
			catch (ServerErrorException e)
			{
				status = e.Code / 1000;
				response.AddHeader("ASFERRORCODE", e.Code.ToString());
			}
			Console.WriteLine("GameServer: " + (route ?? path) + " -> " + status + (response.Headers["ASFERRORCODE"] != null ? " " + response.Headers["ASFERRORCODE"] : ""));
			response.StatusCode = status;
			response.ContentLength64 = reply.Length;
			response.OutputStream.Write(reply, 0, reply.Length);
			response.Close();
		}
	}

	/// <summary>
	/// The JSON object of a request body, read by key. A missing or wrongly typed key answers BadSyntax.
	/// </summary>
	public sealed class Request
	{
		public const int ClientVersion = 267128;

		private readonly JsonObject m_Object;

		private Request(JsonObject a_Object)
		{
			m_Object = a_Object;
		}

		public static Request Parse(byte[] a_Body)
		{
			try
			{
				JsonObject obj = a_Body.Length == 0 ? new JsonObject() : JsonNode.Parse(Encoding.ASCII.GetString(a_Body)) as JsonObject;
				if (obj == null)
				{
					throw new ServerErrorException(ErrorCode.BadSyntax);
				}
				return new Request(obj);
			}
			catch (JsonException)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
		}

		/// <summary>A nested object of a request.</summary>
		public static Request Of(JsonNode a_Node)
		{
			JsonObject obj = a_Node as JsonObject;
			if (obj == null)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			return new Request(obj);
		}

		/// <summary>The objects of an array key; none when the key is missing.</summary>
		public Request[] Objects(string a_Key)
		{
			JsonNode node = m_Object[a_Key];
			if (node == null)
			{
				return new Request[0];
			}
			JsonArray array = node as JsonArray;
			if (array == null)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			Request[] result = new Request[array.Count];
			for (int i = 0; i < result.Length; ++i)
			{
				result[i] = Of(array[i]);
			}
			return result;
		}

		/// <summary>Every request but Client/Timestamp carries the client's version; another version is refused.</summary>
		public void CheckVersion()
		{
			if (Int("Version") != ClientVersion)
			{
				throw new ServerErrorException(ErrorCode.ClientVersionMismatch);
			}
		}

		public bool Has(string a_Key)
		{
			return m_Object[a_Key] != null;
		}

		public JsonNode Node(string a_Key)
		{
			return m_Object[a_Key];
		}

		public long Long(string a_Key)
		{
			return ToLong(Required(a_Key));
		}

		public int Int(string a_Key)
		{
			long value = Long(a_Key);
			if (value < int.MinValue || value > int.MaxValue)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			return (int)value;
		}

		public uint UInt(string a_Key)
		{
			long value = Long(a_Key);
			if (value < 0 || value > uint.MaxValue)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			return (uint)value;
		}

		public int Int(string a_Key, int a_Default)
		{
			return Has(a_Key) ? Int(a_Key) : a_Default;
		}

		public bool Bool(string a_Key)
		{
			JsonValue value = Required(a_Key) as JsonValue;
			bool result;
			if (value == null || !value.TryGetValue(out result))
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			return result;
		}

		public string String(string a_Key)
		{
			JsonValue value = Required(a_Key) as JsonValue;
			string result;
			if (value == null || !value.TryGetValue(out result))
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			return result;
		}

		/// <summary>A byte array the client sent as a Base64 string.</summary>
		public byte[] Bytes(string a_Key)
		{
			try
			{
				return Convert.FromBase64String(String(a_Key));
			}
			catch (FormatException)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
		}

		public int[] IntArray(string a_Key)
		{
			JsonArray array = Required(a_Key) as JsonArray;
			if (array == null)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			int[] result = new int[array.Count];
			for (int i = 0; i < result.Length; ++i)
			{
				result[i] = (int)ToLong(array[i]);
			}
			return result;
		}

		public static long ToLong(JsonNode a_Node)
		{
			JsonValue value = a_Node as JsonValue;
			long result;
			if (value == null || value.GetValueKind() != JsonValueKind.Number || !value.GetValue<JsonElement>().TryGetInt64(out result))
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			return result;
		}

		private JsonNode Required(string a_Key)
		{
			JsonNode node = m_Object[a_Key];
			if (node == null)
			{
				throw new ServerErrorException(ErrorCode.BadSyntax);
			}
			return node;
		}
	}
}

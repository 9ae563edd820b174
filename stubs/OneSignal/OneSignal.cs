// Stand-in for the OneSignal push service: device ids, scheduled notifications kept in OneSignal.json, and a loopback API that cancels pending ones, unreachable while the device is offline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using EngineHost;
using UnityEngine;

public static class OneSignal
{
	public enum LOG_LEVEL { DEBUG }

	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
	public delegate void IdsAvailable(string playerID, string pushToken);
	public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
	public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

	class Pending
	{
		public string id, template_id;
		public DateTime send_after;
		public List<string> include_player_ids;
	}

	static readonly object gate = new object();
	static NotificationReceived opened;
	static bool subscribed = true;
	static string api;

	static string FilePath => Path.Combine(Application.persistentDataPath, "OneSignal.json");

	/// <summary>
	/// Does nothing here.
	/// </summary>
	public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel) { }

	/// <summary>
	/// The app id and Google project number are ignored; only the handler for opened notifications
	/// is kept.
	/// </summary>
	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate) => opened = inNotificationDelegate;

	public static void SetSubscription(bool enable) => subscribed = enable;

	public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
	{
		string device = SystemInfo.deviceUniqueIdentifier;
		Engine.Later(() => inIdsAvailableDelegate?.Invoke(new Guid(Hash(device)).ToString(), Convert.ToHexString(Hash("push:" + device)).ToLowerInvariant()));
	}

	static byte[] Hash(string text) => MD5.HashData(Encoding.UTF8.GetBytes(text));

	public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess inOnPostNotificationSuccess, OnPostNotificationFailure inOnPostNotificationFailure)
	{
		object Field(string name) => data.TryGetValue(name, out object value) ? value : null;
		var n = new Pending { id = Guid.NewGuid().ToString(), template_id = Field("template_id")?.ToString(), send_after = DateTime.UtcNow };
		n.include_player_ids = Field("include_player_ids") is IEnumerable ids && !(ids is string) ? ids.Cast<object>().Select(p => p?.ToString()).Where(p => !string.IsNullOrEmpty(p)).ToList() : new List<string>();
		// Only three failures are simulated here, checked in this order: offline, no recipients,
		// and a send_after not in .NET's universal full date/time format.
		string when = Field("send_after")?.ToString(), error = Application.internetReachability == NetworkReachability.NotReachable ? "No internet connection"
			: n.include_player_ids.Count == 0 ? "include_player_ids is empty"
			: when != null && !DateTime.TryParseExact(when, "U", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out n.send_after) ? "send_after is invalid" : null;
		if (error != null)
		{
			Console.WriteLine("[OneSignal] Failed to post " + n.template_id + ": " + error);
			Engine.Later(() => inOnPostNotificationFailure?.Invoke(new Dictionary<string, object> { ["errors"] = new List<string> { error } }));
			return;
		}
		// Kept only in OneSignal.json and never delivered; Write drops every entry whose send time
		// has passed, so one sent at once is gone at once.
		lock (gate)
			Write(Read().Append(n));
		Console.WriteLine("[OneSignal] Posted " + n.template_id + " for " + when + ": " + n.id);
		Engine.Later(() => inOnPostNotificationSuccess?.Invoke(new Dictionary<string, object> { ["id"] = n.id, ["recipients"] = 1 }));
	}

	public static void OpenNotification(string message, Dictionary<string, object> additionalData)
	{
		if (subscribed)
			opened?.Invoke(message, additionalData, false);
	}

	public static string StartLocalApi()
	{
		lock (gate)
		{
			if (api != null)
				return api;
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() => Serve(listener)) { IsBackground = true }.Start();
			return api = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/api/v1/notifications/";
		}
	}

	/// <summary>Answers each HTTP request on its own connection; while the device is offline it resets the connection, as an unreachable server does.</summary>
	static void Serve(TcpListener listener)
	{
		while (true)
			using (TcpClient client = listener.AcceptTcpClient())
			{
				if (Application.internetReachability == NetworkReachability.NotReachable)
				{
					client.Client.LingerState = new LingerOption(true, 0);
					continue;
				}
				NetworkStream stream = client.GetStream();
				var reader = new StreamReader(stream, Encoding.ASCII);
				string[] request = reader.ReadLine().Split(' ');
				while (!string.IsNullOrEmpty(reader.ReadLine())) { }
				string path = request[1].Split('?')[0], id = path.Substring(path.LastIndexOf('/') + 1);
				int status = 404;
				if (request[0] == "DELETE" && path == "/api/v1/notifications/" + id)
					lock (gate)
					{
						List<Pending> pending = Read();
						// The app_id query and any authorization header are ignored here, though
						// OneSignal's cancel call needs both; only a still pending notification
						// gives 200.
						if (pending.RemoveAll(n => n.id == id && n.send_after > DateTime.UtcNow) > 0)
						{
							Write(pending);
							status = 200;
						}
					}
				Console.WriteLine("[OneSignal] Cancel " + id + ": " + status);
				byte[] body = Encoding.UTF8.GetBytes(status == 200 ? "{\"success\":true}" : "{\"errors\":[\"Notification not found\"]}");
				stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + (status == 200 ? "200 OK" : "404 Not Found") + "\r\nContent-Type: application/json\r\nContent-Length: "
					+ body.Length + "\r\nConnection: close\r\n\r\n"));
				stream.Write(body);
			}
	}

	static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };

	static List<Pending> Read() => File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Pending>>(File.ReadAllText(FilePath), fields) : new List<Pending>();

	static void Write(IEnumerable<Pending> pending) => File.WriteAllText(FilePath, JsonSerializer.Serialize(pending.Where(n => n.send_after > DateTime.UtcNow), fields));
}

namespace OneSignalPush.MiniJSON
{
	public static class Json
	{
		public static string Serialize(object obj) => JsonSerializer.Serialize(obj);
	}
}

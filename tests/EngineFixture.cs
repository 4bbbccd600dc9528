using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Belviro;
using Belviro.Core;
using Belviro.Network.Security;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each on a fresh world whose
// player prefs live in a folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
	public static void Fresh()
	{
		string folder = Path.Combine(Path.GetTempPath(), "hsecrets-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", folder);
		Engine.Reset();
		Belviro.Core.SingletonManager.Clear();
		PlayerPrefs.DeleteAll();
	}

	public static string RepoFile(string relative)
	{
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "src", "Game.csproj")))
		{
			dir = Path.GetDirectoryName(dir);
		}
		return Path.Combine(dir, relative);
	}
}

// The studio's server for a test, on 127.0.0.1: the test's own handler answers each request with a
// body, or null for a 404. The booted networking is pointed at it as the boot scene's setting would.
public sealed class TestServer : IDisposable
{
	private readonly HttpListener m_listener = new HttpListener();
	private readonly Func<HttpListenerRequest, string> m_answer;
	public readonly List<string> Requests = new List<string>();
	public readonly string Address;

	public TestServer(Func<HttpListenerRequest, string> answer)
	{
		m_answer = answer;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		m_listener.Prefixes.Add("http://" + Address + "/");
		m_listener.Start();
		Task.Run(Serve);
	}

	private void Serve()
	{
		while (m_listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = m_listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			lock (Requests)
			{
				Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
			}
			string answer = m_answer(context.Request);
			context.Response.StatusCode = (answer == null) ? 404 : 200;
			byte[] body = Encoding.UTF8.GetBytes(answer ?? string.Empty);
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	/// <summary>Names this server as the studio's server of the booted game's networking.</summary>
	public void PointNetworkingHere()
	{
		SetupNetworking.ServerAddress address = new SetupNetworking.ServerAddress { Server = Servers.Impala, Protocol = Protocol.http, ServerName = Address };
		typeof(SetupNetworking).GetField("m_servers", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SingletonManager.Get<SetupNetworking>(), new[] { address });
	}

	// The online state is static: a fresh offline boot leaves it off for the tests after.
	public void Dispose()
	{
		m_listener.Close();
		World.Fresh();
		Program.Boot();
		Assert.True(Engine.RunUntil(() => SingletonManager.IsReady<SetupNetworking>() && !SetupNetworking.IsNetworkReady, 600));
	}
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does, against the server stand-in started in-process on a free port,
/// with its data folder in a temporary directory and an English device.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly StandInServer Server;
	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "alleren-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Environment.SetEnvironmentVariable("ALLEREN_DATA", DataDir);
		Environment.SetEnvironmentVariable("ALLEREN_SERVER_PORT", port.ToString());
		Environment.SetEnvironmentVariable("ALLEREN_URL_MAP", null);
		CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
		Server = new StandInServer(port);
		Server.Start();
		BeforeHome = null;
	}

	public void Dispose()
	{
		Server.Dispose();
		if (Directory.Exists(DataDir)) { Directory.Delete(DataDir, true); }
	}

	/// <summary>A test's own call between the reset of the statics and the load of Home.</summary>
	protected static Action BeforeHome;

	/// <summary>Starts the game afresh (as a new process would) and runs it until idle.</summary>
	protected static void Launch()
	{
		Game.Restart();
		BeforeHome?.Invoke();
		Player.LoadScene("Home");
		Game.Settle();
	}

	/// <summary>A player past the prologue and tutorial opens the home page from the title on a route.</summary>
	protected static void ToHome(string route = "2", int chapter = 1, string scenario = "1")
	{
		Launch();
		Data.read_prologue = true;
		Data.read_tutorial = true;
		Data.route_id = route;
		Data.chapter_index = chapter;
		Data.scenario_id = scenario;
		Data.action_index = 0;
		Data.extra_scenario_on = false;
		GameDataManager.SaveData();
		Tap("OnClickStartBtn");
		Assert.Contains("page: HomePage(Clone)", Screen);
	}

	/// <summary>... and starts that route's story from the home page.</summary>
	protected static void EnterRoute(string route, int chapter = 1, string scenario = "1")
	{
		ToHome(route, chapter, scenario);
		Tap("OnClickStartBtn");
		Assert.Equal("Adventure", Player.ActiveScene);
	}

	/// <summary>Runs frames until the condition holds (at most 60 s of game time).</summary>
	protected static void Until(Func<bool> condition)
	{
		for (int i = 0; i < 1200 && !condition(); i++) { Player.Frame(); }
		Assert.True(condition());
	}

	/// <summary>One line of host input; fails the test when the tap reached nothing or threw.</summary>
	protected static void Tap(string line)
	{
		Assert.Null(Game.Command(line));
	}

	protected static string Screen { get { return Game.Screen(); } }

	protected static GameData Data { get { return GameDataManager.GameDatas; } }

	/// <summary>The forms of the requests the server got for an api.</summary>
	protected List<Dictionary<string, string>> Sent(string api)
	{
		return Server.Requests.Where(r => r.Key == api).Select(r => r.Value).ToList();
	}
}

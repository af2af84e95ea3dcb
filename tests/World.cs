// The shared world the tests run in: the engine stand-in is one static world and the game's
// singletons are static, so the persistent scenes are built once per test run, behind the licence
// check (the scene table's scenes do not hold PlatformInitialization). The room server stand-in is
// started for the run, on a free port of this machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    public record Frame(float Time, bool SpinnerActive, bool StaticCanvasLoaded, string ActiveScene);

    /// <summary>What each frame of the boot looked like, from Static to the Splash scene.</summary>
    public static readonly List<Frame> BootTrace = new List<Frame>();
    public static string ServerUrl { get; private set; }
    public static string DataPath { get; private set; }
    static bool _Booted;

    public static string RepoRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "PartyGame.slnx"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    public static void Boot()
    {
        if (_Booted) return;
        _Booted = true;
        DataPath = Path.Combine(Path.GetTempPath(), "partygame-tests-" + Guid.NewGuid().ToString("N"));
        System.Environment.SetEnvironmentVariable("PARTY_DATA_PATH", DataPath);
        StartServer();
        // The run's first socket.io connection takes seconds (warm-up); the game's own gives up after four.
        new Phone().Dispose();

        Start.SceneTable.Register();
        EngineHost.LoadScene("Static");
        EngineHost.RunUntil(() =>
        {
            BootTrace.Add(new Frame(Time.time, SpinnerController.Instance.Active,
                SceneManager.GetSceneByName("StaticCanvas").isLoaded, SceneManager.GetActiveScene().name));
            return SceneManager.GetActiveScene().name == "Splash";
        }, 30f);
    }

    static void StartServer()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var info = new ProcessStartInfo("node", "server.js")
        {
            WorkingDirectory = Path.Combine(RepoRoot, "stubs", "server"),
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        info.Environment["PORT"] = port.ToString();
        var server = Process.Start(info);
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(); } catch (Exception) { } };
        server.StandardOutput.ReadLine();
        ServerUrl = "http://127.0.0.1:" + port;
        System.Environment.SetEnvironmentVariable("PARTY_SERVER_URL", ServerUrl);
    }

    /// <summary>Runs frames until the condition holds; fails the test if it does not within the time.</summary>
    public static void RunUntil(Func<bool> condition, float maxSeconds, string what)
    {
        Assert.True(EngineHost.RunUntil(condition, maxSeconds), "timed out waiting for " + what);
    }

    /// <summary>
    /// Runs frames in real time (as the start does) until the condition holds: for waits on the
    /// network, whose replies take real time while the game's own timeouts count engine time.
    /// </summary>
    public static void RunRealTime(Func<bool> condition, float maxSeconds, string what)
    {
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < maxSeconds, "timed out waiting for " + what);
            System.Threading.Thread.Sleep(5);
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.RunFrame((float)(now - last));
            last = now;
        }
    }

    public static Rewired.Player Player => Rewired.ReInput.players.GetPlayer(0);

    /// <summary>Loads a scene through the game's SceneLoader and waits until it is active and shown.</summary>
    public static void LoadScene(string name, float minimumTime = 0f)
    {
        Boot();
        SceneLoader.Instance.LoadScene(name, Color.black, minimumTime);
        RunUntil(() => SceneManager.GetActiveScene().name == name && !LoadingScreen.Instance.IsShowing, 60f, "scene " + name);
    }

    /// <summary>Connects the game to the room server stand-in and waits for its room, as the lobby does.</summary>
    public static string EnsureRoom()
    {
        Boot();
        var sockets = WebSocketsManager.Instance;
        if (!sockets.IsConnected || sockets.CurrentRoomState != WebSocketsManager.RoomState.Ready)
        {
            sockets.StartCoroutine(sockets.StartConnectionCoroutine());
            // A slow machine may miss the game's connection timeouts: the host presses Continue on
            // the error popup, as a player would, and the game tries again.
            RunRealTime(() =>
            {
                if (ErrorController.Instance.IsOpen) ErrorController.Instance.ContinueGame();
                return sockets.CurrentRoomState == WebSocketsManager.RoomState.Ready;
            }, 40f, "a room");
        }
        return sockets.RoomCode;
    }
}

/// <summary>A player's phone: any socket.io client, as a browser would be.</summary>
public sealed class Phone : IDisposable
{
    readonly SocketIOClient.SocketIO _Client;
    public readonly System.Collections.Concurrent.ConcurrentQueue<(string Name, System.Text.Json.Nodes.JsonNode Data)> Received = new();
    public string Id => _Client.Id;

    public Phone()
    {
        _Client = new SocketIOClient.SocketIO(new Uri(World.ServerUrl));
        _Client.OnAny((name, context) =>
        {
            var packet = System.Text.Json.Nodes.JsonNode.Parse(context.RawText).AsArray();
            Received.Enqueue((name, packet.Count > 1 ? packet[1] : null));
            return System.Threading.Tasks.Task.CompletedTask;
        });
        _Client.ConnectAsync().Wait();
    }

    public void Emit(string name, object data) => _Client.EmitAsync(name, new object[] { data }).Wait();

    /// <summary>Runs frames until this phone receives the event; returns its data.</summary>
    public System.Text.Json.Nodes.JsonNode WaitFor(string name, float maxSeconds = 10f)
    {
        System.Text.Json.Nodes.JsonNode found = null;
        World.RunRealTime(() =>
        {
            while (Received.TryDequeue(out var e))
                if (e.Name == name) { found = e.Data ?? new System.Text.Json.Nodes.JsonObject(); return true; }
            return false;
        }, maxSeconds, name);
        return found;
    }

    /// <summary>Joins the game's room as a new player and returns the user ID it was given.</summary>
    public string Join(string room, string name)
    {
        Emit("user.joinRoom", new Dictionary<string, object> { ["room"] = room, ["name"] = name });
        return (string)WaitFor("game.userJoinSuccess")["userID"];
    }

    public void Dispose() => _Client.DisconnectAsync().ContinueWith(t => _Client.Dispose());
}

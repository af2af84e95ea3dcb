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

    public static Rewired.Player Player => Rewired.ReInput.players.GetPlayer(0);
}

/*
 * StartTests runs Start.dll as a separate dotnet process and checks that it stops at the licence
 * refusal, printing a relaunch message and a quit line without initializing Steam. BootTests
 * checks the per-frame trace World.Boot records between loading Static and reaching Splash.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void TheStartEndsAtTheLicenceRefusal()
    {
        var info = new ProcessStartInfo("dotnet", "Start.dll")
        {
            WorkingDirectory = System.AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        // Gives the child process its own data folder under the temp directory.
        info.Environment["PARTY_DATA_PATH"] = Path.Combine(Path.GetTempPath(), "partygame-start-test");
        using var start = Process.Start(info);
        // Reads all output before waiting, so the child cannot stall on a full output pipe. The
        // wait is capped at 60 s.
        string output = start.StandardOutput.ReadToEnd();
        Assert.True(start.WaitForExit(60000));
        Assert.Contains("relaunch", output, System.StringComparison.OrdinalIgnoreCase);
        Assert.Contains("The game has quit.", output);
        Assert.DoesNotContain("[Steam] Initialized!", output);
    }
}

public class BootTests
{
    [Fact]
    public void FirstLoadShowsTheSpinnerLoadsStaticCanvasWaitsAndLoadsSplash()
    {
        World.Boot();
        var trace = World.BootTrace;
        var canvasLoaded = trace.First(f => f.StaticCanvasLoaded);
        var splash = trace.First(f => f.ActiveScene == "Splash");
        // Start yields one frame first: the spinner shows from the second frame on.
        var shown = trace.First(f => f.SpinnerActive);
        Assert.True(shown.Time < 0.11f && shown.Time < canvasLoaded.Time);
        Assert.True(trace.Where(f => f.Time >= shown.Time && f.Time < canvasLoaded.Time).All(f => f.SpinnerActive));
        // At least 2 s pass between the canvas loading and Splash becoming active.
        Assert.True(splash.Time - canvasLoaded.Time >= 2f);
        Assert.False(splash.SpinnerActive);
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Static").isLoaded);
    }
}

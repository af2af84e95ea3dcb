// The host's part: what the engine's player does at launch. It registers the scene table, loads
// Static, puts the PlatformInitialization object into it and runs frames in real time until the
// game calls Application.Quit.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main()
        {
            SceneTable.Register();
            EngineHost.LoadScene("Static");
            new GameObject("PlatformInitialization").AddComponent<PlatformInitialization>();

            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!EngineHost.HasQuit)
            {
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - last));
                last = now;
                Thread.Sleep(16);
            }
            Console.WriteLine("The game has quit.");
            return 0;
        }
    }
}

/*
 * Tests of the Credits scene. CreditsController plays a countdown movie and then the credits movie
 * through a MediaPlayer, and afterwards loads the Lobby. RunCredits sets a blank movie length,
 * loads the scene and hands the controller, its MediaPlayer and a list of Lobby load times to a
 * callback. It then waits for the lobby and a ready room and asserts that exactly one load
 * happened. A load is noticed by its "[TEMP] Loading: Lobby" log line. The last test checks which
 * hint icon the credits show for each kind of connected controller.
 */
using System.Collections.Generic;
using System.Linq;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CreditsTests
{
    /// <summary>
    /// Runs the credits with movies of the given length, noting when each Lobby load starts; ends in
    /// the lobby with the game's new room ready.
    /// </summary>
    static void RunCredits(float movieLength, System.Action<CreditsController, MediaPlayer, List<float>> drive)
    {
        var loads = new List<float>();
        Application.LogCallback onLog = (message, stack, type) => { if (message == "[TEMP] Loading: Lobby") loads.Add(Time.time); };
        // BlankMovieLength is static, so it is saved here and restored in finally for the tests
        // that follow.
        float length = MediaPlayer.BlankMovieLength;
        Application.logMessageReceived += onLog;
        try
        {
            MediaPlayer.BlankMovieLength = movieLength;
            World.LoadScene("Credits");
            var credits = (CreditsController)Object.FindObjectOfType(typeof(CreditsController));
            drive(credits, credits.Player.GetComponent<MediaPlayer>(), loads);
            // Waits in game time, up to 30 seconds, until the Lobby is active and the loading
            // screen has gone.
            World.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby" && !LoadingScreen.Instance.IsShowing, 30f, "the lobby");
            // An extra second lets a second Lobby load be logged, so Assert.Single can catch a
            // double return.
            EngineHost.RunFor(1f);
            Assert.Single(loads);
            World.RunRealTime(() => WebSocketsManager.Instance.CurrentRoomState == WebSocketsManager.RoomState.Ready, 10f, "the new room");
        }
        finally
        {
            Application.logMessageReceived -= onLog;
            MediaPlayer.BlankMovieLength = length;
        }
    }

    [Fact]
    public void CreditsPlayTheCountdownThenTheCreditsWithTheCameraMoveThenGoBackToANewRoomOnce()
    {
        // The room code from before the credits; the lobby must come back with a different one.
        string room = World.EnsureRoom();
        RunCredits(5f, (credits, media, loads) =>
        {
            var camera = credits.MainCamera;
            // 0 means the credits movie has not started; the first frame that shows its path
            // records the time.
            float creditsAt = 0f;
            World.RunUntil(() =>
            {
                // On every frame, the player must render into the credits' ScreenImage.
                Assert.Same(credits.ScreenImage, credits.Player.Target);
                if (media.MediaPath == CreditsController.CreditsPath && creditsAt == 0f)
                {
                    creditsAt = Time.time;
                    // The four-second camera move has ended during the countdown.
                    Assert.Equal(1.85, camera.orthographicSize, 3);
                    Assert.Equal(0.21, camera.transform.localPosition.y, 3);
                    Assert.False(media.Muted);
                }
                else if (creditsAt == 0f) Assert.Equal(SubTheTitleController.CountdownMoviePath, media.MediaPath);
                return loads.Count > 0;
            }, 30f, "the end of the credits");
            // With 5-second movies, the Lobby load starts no sooner than 5 seconds after the
            // credits began; 1e-3 allows for frame timing.
            Assert.True(loads[0] - creditsAt >= 5f - 1e-3f);
            // A Pause once the credits have ended does not go back a second time.
            World.Player.Press("Pause");
        });
        // A different code shows the return made a new room.
        Assert.NotEqual(room, WebSocketsManager.Instance.RoomCode);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PauseStopsAndUnloadsTheMovieAndGoesBackOnce(bool duringCountdown)
    {
        World.EnsureRoom();
        RunCredits(3f, (credits, media, loads) =>
        {
            // duringCountdown picks which of the two movies the Pause interrupts, half a second
            // into it.
            string movie = duringCountdown ? SubTheTitleController.CountdownMoviePath : CreditsController.CreditsPath;
            World.RunUntil(() => media.MediaPath == movie, 10f, movie);
            EngineHost.RunFor(0.5f);
            World.Player.Press("Pause");
            // One 0.05-second frame after Pause, the movie has stopped and its path has been
            // cleared.
            EngineHost.RunFrame(0.05f);
            Assert.False(media.IsPlaying);
            Assert.Null(media.MediaPath);
            float pressed = Time.time;
            World.RunUntil(() => loads.Count > 0, 10f, "the lobby load");
            // The load follows within half a second, well before the 3-second movie would have
            // ended.
            Assert.True(loads[0] - pressed < 0.5f);
        });
    }

    /// <summary>
    /// With no joystick the desktop icon shows. The Xbox name and an unrecognised Logitech name
    /// both give the Xbox 360 icon, and both Sony names give the PS4 icon. The PS4 icon shows even
    /// for a pad that was reconnected and is not the last active one.
    /// </summary>
    [Theory]
    [InlineData(null, true, "DesktopIcon")]
    [InlineData("Xbox One For Windows", true, "Xbox360Icon")]
    [InlineData("Sony PlayStation 4 Controller", true, "PS4Icon")]
    [InlineData("PS4 Wireless Controller", true, "PS4Icon")]
    [InlineData("Logitech Dual Action", true, "Xbox360Icon")]
    [InlineData("Sony PlayStation 4 Controller", false, "PS4Icon")]
    public void TheHintIconFollowsTheLastActiveController(string joystickName, bool lastActive, string icon)
    {
        World.Boot();
        var controllers = World.Player.controllers;
        var joystick = joystickName == null ? null : new Rewired.Joystick(joystickName);
        float length = MediaPlayer.BlankMovieLength;
        try
        {
            if (joystick != null) controllers.AddController(joystick);
            // Pressing UIHorizontal with the joystick makes it the last active controller before
            // the credits load.
            World.Player.Press("UIHorizontal", joystick);
            // Unplugged and plugged in again, the joystick is connected but not the last active one.
            if (!lastActive) { controllers.RemoveController(joystick); controllers.AddController(joystick); }
            // A 60-second movie keeps the credits playing while the icons are read.
            MediaPlayer.BlankMovieLength = 60f;
            World.LoadScene("Credits");
            var credits = (CreditsController)Object.FindObjectOfType(typeof(CreditsController));
            var icons = new[] { credits.DesktopIcon, credits.PS4Icon, credits.WiiUIcon, credits.SwitchIcon, credits.XboxOneIcon, credits.Xbox360Icon };
            // Exactly one of the six icons is active, and it is the expected one.
            Assert.Equal(new[] { icon }, icons.Where(i => i.activeSelf).Select(i => i.name));
            World.LoadScene("Lobby");
        }
        finally
        {
            // The joystick is removed in finally so later tests see no extra controller.
            if (joystick != null) controllers.RemoveController(joystick);
            MediaPlayer.BlankMovieLength = length;
        }
    }
}

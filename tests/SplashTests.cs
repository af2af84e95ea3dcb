/*
 * Plays the Splash scene through to the Lobby and checks the order, timing and audio of the intro,
 * the publisher movie and the title movie. RunSplash records one Snap per frame while Splash is
 * active, and can press UISubmit while the movie object is shown. WithSetup sets movie length,
 * language, debug flag, voice-over and starting music, then restores them in finally. The tests
 * measure gaps between the first snapshots where the intro, the publisher movie and the title
 * movie appear.
 */
using System.Collections.Generic;
using System.Linq;
using RenderHeads.Media.AVProVideo;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SplashTests
{
    record Snap(float T, bool Intro, string Movie, bool Muted, float TitleAlpha, string VO, string Music, bool CameraWhite, string Scene);

    /// <summary>Runs a fresh Splash scene until the Lobby is active, pressing UISubmit each frame when asked.</summary>
    static List<Snap> RunSplash(bool pressing)
    {
        World.LoadScene("Splash");
        var splash = (SplashController)Object.FindObjectOfType(typeof(SplashController));
        var media = splash.SplashMovie.GetComponent<MediaPlayer>();
        var vo = AudioManager.Instance.VOAudioSource;
        var music = AudioManager.Instance.GetComponentsInChildren<AudioSource>().First(s => s.gameObject.name == "Music");
        var snaps = new List<Snap>();
        World.RunUntil(() =>
        {
            string scene = SceneManager.GetActiveScene().name;
            if (scene == "Splash")
                snaps.Add(new Snap(Time.time, splash.DeveloperIntro.isPlaying, media.IsPlaying ? media.MediaPath : null, media.Muted,
                    splash.TitleSplash.alpha, vo.isPlaying ? vo.clip.name : null, music.clip?.name, splash.MainCamera.backgroundColor == Color.white, scene));
            // A destroyed Unity object tests false, so presses stop once the splash objects are
            // gone.
            if (pressing && splash && splash.SplashMovie.gameObject.activeSelf) World.Player.Press("UISubmit");
            // The wait ends when the Lobby is active and the loading screen is gone, within 300 s.
            return scene == "Lobby" && !LoadingScreen.Instance.IsShowing;
        }, 300f, "the lobby after the splash");
        return snaps;
    }

    static void WithSetup(float movieLength, GameManager.LanguageSettings language, bool debugBuild, System.Action run)
    {
        World.Boot();
        var game = GameManager.Instance;
        // Saves the values changed below so finally can put them back.
        var (length, lang, debug, vo) = (MediaPlayer.BlankMovieLength, game.CurrentLanguage, Debug.isDebugBuild, game.EnableVoiceOver);
        try
        {
            // The theory uses 2 s movies and the skip test 60 s, so movies that end within 2 s in
            // the skip test were skipped.
            MediaPlayer.BlankMovieLength = movieLength;
            game.SetCurrentLangage(language);
            Debug.isDebugBuild = debugBuild;
            game.EnableVoiceOver = true;
            // Starting on another track lets the test see when Title music begins.
            AudioManager.Instance.PlayMusic("InactiveUsers");
            run();
        }
        finally
        {
            (MediaPlayer.BlankMovieLength, Debug.isDebugBuild, game.EnableVoiceOver) = (length, debug, vo);
            game.SetCurrentLangage(lang);
        }
    }

    [Theory]
    [InlineData(GameManager.LanguageSettings.English, false, "SplashVO")]
    [InlineData(GameManager.LanguageSettings.French, true, "FrenchSplashVO")]
    public void SplashPlaysTheIntroAndMoviesWithVoiceOverAndMusicThenLoadsTheLobby(GameManager.LanguageSettings language, bool debugBuild, string voiceOver)
    {
        WithSetup(2f, language, debugBuild, () =>
        {
            // Set before the splash runs, so the final assertion shows whether the splash kept or
            // dropped the stat.
            SteamUserStats.SetStat("SplashTestStat", 1);
            var snaps = RunSplash(pressing: false);
            var intro = snaps.First(s => s.Intro);
            var publisher = snaps.First(s => s.Movie == SplashController.PublisherMoviePath);
            var title = snaps.First(s => s.Movie == SplashController.SplashMoviePath);
            var end = snaps.Last();

            // The whole intro animation plays, then half a second more.
            Assert.True(publisher.T - intro.T >= 3f + 0.5f - 1e-3f);
            Assert.Contains(snaps, s => s.Movie == SplashController.PublisherMoviePath && s.TitleAlpha == 1f);
            Assert.True(title.T - publisher.T >= 2f - 1e-3f);
            // Neither voice-over nor Title music may start before the title movie.
            Assert.DoesNotContain(snaps.Where(s => s.T < title.T), s => s.VO == voiceOver || s.Music == "Title");
            Assert.Equal((voiceOver, "Title", true), (title.VO, title.Music, title.Muted));
            Assert.True(end.T - title.T >= 2f - 1e-3f && end.CameraWhite);
            // After the splash, GetStat returns false in a debug build and true otherwise.
            Assert.Equal(!debugBuild, SteamUserStats.GetStat("SplashTestStat", out int _));
        });
    }

    [Fact]
    public void UISubmitSkipsTheIntroAndBothMovies()
    {
        WithSetup(60f, GameManager.LanguageSettings.English, false, () =>
        {
            var snaps = RunSplash(pressing: true);
            var intro = snaps.First(s => s.Intro);
            var publisher = snaps.First(s => s.Movie == SplashController.PublisherMoviePath);
            var title = snaps.First(s => s.Movie == SplashController.SplashMoviePath);
            // Skipped, the intro does not get its extra half second.
            Assert.True(publisher.T - intro.T < 0.5f);
            Assert.True(title.T - publisher.T < 2f);
            Assert.True(snaps.Last().T - title.T < 2f);
        });
    }
}

/*
 * Plays the startup splash sequence in one Start coroutine and then loads the Lobby scene. The
 * developer intro animation, the publisher movie and the title movie each run until they end or
 * player 0 presses UISubmit through Rewired. That lets each stage be skipped on its own. Fades use
 * DOTween and movies use MoviePlayer, whose Target colour switches between black and white between
 * stages.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SplashController : MonoBehaviour
{
    private IEnumerator Start()
    {
        this.PublisherSplash.alpha = (this.TitleSplash.alpha = 0f);
        this.DeveloperSplash.alpha = 1f;
        yield return Yielders.Seconds(0.5f);
        Rewired.Player player = Rewired.ReInput.players.GetPlayer(0);
        this.DeveloperIntro.Play();
        bool buttonPressed = false;
        while (this.DeveloperIntro.isPlaying && !buttonPressed)
        {
            if (player.GetButtonDown("UISubmit"))
            {
                buttonPressed = true;
            }
            yield return null;
        }
        // The extra half-second pause happens only when the intro ran to its end.
        if (!buttonPressed)
        {
            yield return Yielders.Seconds(0.5f);
        }
        // This fade is not awaited. It runs for its 1 second while the publisher movie starts.
        this.DeveloperSplash.DOFade(0f, 1f);
        buttonPressed = false;

        #region UYW
        yield return this.SplashMovie.Play(SplashController.PublisherMoviePath, false, true);
        // The title fades in over 0.5 s after the movie's Play call has been yielded on, and
        // before skip polling starts.
        yield return this.TitleSplash.DOFade(1f, 0.5f).WaitForCompletion();

        while (this.SplashMovie.IsPlaying && !buttonPressed)
        {
            if (player.GetButtonDown("UISubmit"))
            {
                buttonPressed = true;
            }
            yield return null;
        }
        this.SplashMovie.Target.color = Color.black;
        yield return Yielders.Seconds(0.35f);
        // The voice-over clip set follows the current language: French clips or the default set.
        Singleton<AudioManager>.Instance.PlayVoiceOver("1.X", (Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French) ? this.FrenchSplashVO : this.SplashVO);
        Singleton<AudioManager>.Instance.PlayTitleMusic();
        this.SplashMovie.Target.color = Color.black;
        yield return this.SplashMovie.Play(SplashController.SplashMoviePath, false, true);
        yield return Yielders.Seconds(0.35f);
        this.SplashMovie.Target.color = Color.white;

        buttonPressed = false;
        while (this.SplashMovie.IsPlaying && !buttonPressed) 
        {
            // The camera background is set to white again on every frame while the title movie
            // plays.
            MainCamera.backgroundColor = Color.white;
            if (player.GetButtonDown("UISubmit"))
            {
                buttonPressed = true;
            }
            yield return null;
        }
        #endregion

        this.SplashMovie.gameObject.SetActive(false);
        SplashMovie.Unload();
        Singleton<SceneLoader>.Instance.LoadScene("Lobby", Color.white);
        // Debug builds reset achievement progress each time the splash finishes.
        if (Debug.isDebugBuild)
        {
            Debug.Log("[UYW] Resetting stats");
            Singleton<AchievementManager>.Instance.ResetAchievementProgress();
        }
        yield break;
    }
    public static string SplashMoviePath = "Videos/Splash/UYW_Title_Splash";
    public static string PublisherMoviePath = "Videos/Splash/UYW_Sytavan_Splash";
    public CanvasGroup DeveloperSplash;
    public CanvasGroup PublisherSplash;
    public CanvasGroup TitleSplash;
    public Animation DeveloperIntro;
    public Camera MainCamera;
    [Header("VO Clips")]
    public AudioClip[] SplashVO;
    public AudioClip[] FrenchSplashVO;
    public AudioClip SytavanSplashIntro;
    [Header("Movie Clips")]
    public MoviePlayer SplashMovie;
    private enum SplashState
    {
        Developer,
        Publisher,
        Movie,
        Title
    }
}

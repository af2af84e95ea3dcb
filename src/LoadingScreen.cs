/*
 * Chooses a loading screen by scene name, showing that container and, for the four game scenes,
 * starting its title music and a voice over from the French or default clip set, picked by the
 * current language. Hide always hides all five containers and clears IsShowing, whichever one was
 * shown.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class LoadingScreen : Singleton<LoadingScreen>
{
	public LoadingContainer BasicContainer;
	public LoadingContainer SubTheTitleContainer;
	public LoadingContainer ExtraExtraContainer;
    public LoadingContainer BlankoMaticContainer;
	public LoadingContainer SurveySaysController;
	public GameObject TVStatic;

	[Header("Audio Clips")]
	public AudioClip[] STTTitleClips;
	public AudioClip[] EETitleClips;
	public AudioClip[] BMTitleClips;
	public AudioClip[] SSTitleClips;

	[Header("French Audio Clips")]
	public AudioClip[] FrenchSTTTitleClips;
	public AudioClip[] FrenchEETitleClips;
	public AudioClip[] FrenchBMTitleClips;
	public AudioClip[] FrenchSSTitleClips;

	public bool IsShowing { get; private set; }

    /// <summary>
    /// An unmatched name shows nothing, but IsShowing still becomes true; Lobby shows only the
    /// basic container, with no audio.
    /// </summary>
    public void Show(string sceneName)
    {
		IsShowing = true;

        switch (sceneName)
        {
            case "SubTheTitle":
				SubTheTitleContainer.Show();
                AudioManager.Instance.PlayMusic("STT_Title", 1f, true);
                // With French as the current language the French clip array is passed; any other
                // setting passes STTTitleClips.
                AudioManager.Instance.PlayVoiceOver("5.X", GameManager.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchSTTTitleClips : STTTitleClips);
                break;
            case "ExtraExtra":
				ExtraExtraContainer.Show();
                AudioManager.Instance.PlayMusic("EE_Title", 1f, true);
				AudioManager.Instance.PlayVoiceOver("6.X", GameManager.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchEETitleClips : EETitleClips);
				break;
            case "BlankoMatic":
				BlankoMaticContainer.Show();
                AudioManager.Instance.PlayMusic("BM_Title", 1f, true);
				AudioManager.Instance.PlayVoiceOver("7.X", GameManager.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchBMTitleClips : BMTitleClips);
				break;
            case "SurveySays":
                SurveySaysController.Show();
				// This theme plays at 0.4 volume where the other scenes use 1.
				AudioManager.Instance.PlayMusic("SS_Theme", 0.4f, true);
				AudioManager.Instance.PlayVoiceOver("8.X", GameManager.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchSSTitleClips : SSTitleClips);
				break;
            case "Lobby":
				BasicContainer.Show();
                break;
        }
    }

    public void Hide()
    {
        // Hiding every container lets Hide follow any Show without knowing which one ran.
        BasicContainer.Hide();
        SubTheTitleContainer.Hide();
		ExtraExtraContainer.Hide();
		BlankoMaticContainer.Hide();
		SurveySaysController.Hide();

        IsShowing = false;
    }
}

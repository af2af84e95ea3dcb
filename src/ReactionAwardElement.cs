/*
 * A coroutine plays a spectator voice-over for a user's reaction, then slides an icon and a title
 * into view. It tilts the icon, then shrinks and moves it to the given position while the title
 * returns to where it started. It finishes only after the voice-over audio source has stopped
 * playing.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ReactionAwardElement : MonoBehaviour
{
    [Header("Audio Clips")]
    public AudioClip[] SpectatorClips;
    public AudioClip[] AlsoSpectatorClips;

    [Header("French Audio Clips")]
    public AudioClip[] FrenchSpectatorClips;
    public AudioClip[] FrenchAlsoSpectatorClips;

    [SerializeField] private float _IconEndPositionY;
    [SerializeField] private float _TitleEndPositionY;
    [SerializeField] private Image _IconImage;
    [SerializeField] private Image _TitleImage;

    public IEnumerator ShowReaction(UserManager.User.Reaction reaction, Vector2 finalPosition, bool isFirstReaction)
    {
        // The clip set depends on the language and on whether this is the first reaction; French
        // settings use the French arrays.
        AudioClip[] spectatorClips = null;
        if (isFirstReaction)
        {
            spectatorClips = Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ?
                                                                    FrenchSpectatorClips : SpectatorClips;

        }
        else
        {
            spectatorClips = Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ?
                                                                                                FrenchAlsoSpectatorClips : AlsoSpectatorClips;
        }


        switch (reaction)
        {
            // Lol always draws from the first-reaction arrays, whatever isFirstReaction is; any
            // reaction not listed here plays no voice-over.
            case UserManager.User.Reaction.Lol:

                Singleton<AudioManager>.Instance.PlayVoiceOver("14.X", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ?
                                                                    FrenchSpectatorClips : SpectatorClips);
                break;

            case UserManager.User.Reaction.Eww:
                Singleton<AudioManager>.Instance.PlayVoiceOver("15.X", spectatorClips);
                break;

            case UserManager.User.Reaction.Offensive:
                Singleton<AudioManager>.Instance.PlayVoiceOver("17.X", spectatorClips);
                break;
        }

        // Saved before the tweens start so the title can be moved back to this height at the end.
        var titleStartPosition = _TitleImage.transform.localPosition.y;
        _IconImage.rectTransform.DOAnchorPosY(_IconEndPositionY, 1.0f).SetEase(Ease.OutQuad);
        _TitleImage.rectTransform.DOAnchorPosY(_TitleEndPositionY, 1.0f).SetEase(Ease.OutQuad);

        // Covers the one-second slide-in plus two seconds of hold.
        yield return Yielders.Seconds(3.0f);

        _IconImage.transform.DOLocalRotate(new Vector3(0, 0, -20.0f), 0.5f).SetEase(Ease.OutQuad);

        // Lets the half-second tilt finish before the icon is rotated back.
        yield return Yielders.Seconds(0.5f);

        _IconImage.transform.DOLocalRotate(new Vector3(0, 0, 0), 1.0f).SetEase(Ease.InQuad);
        _IconImage.transform.DOScale(0.35f, 1.0f).SetEase(Ease.InQuad);
        _TitleImage.transform.DOLocalMoveY(titleStartPosition, 1.0f).SetEase(Ease.InQuad);
        _IconImage.rectTransform.DOAnchorPos(finalPosition, 1.0f).SetEase(Ease.InQuad);
        yield return Yielders.Seconds(1.0f);

        // The animation takes 4.5 s in total; this loop checks once per frame so the coroutine
        // ends only after the voice-over does.
        while (Singleton<AudioManager>.Instance.VOAudioSource.isPlaying)
        {
            yield return null;
        }

    }
}

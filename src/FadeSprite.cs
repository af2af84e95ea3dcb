/*
 * Sets a SpriteRenderer's alpha to a starting value and tweens it to a final value with DOTween,
 * after an optional delay, then raises OnComplete. SetColor stops any running tween before
 * applying a colour directly.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

[RequireComponent(typeof(SpriteRenderer))]
public class FadeSprite : MonoBehaviour {

    public float StartingValue = 1f, FinalValue;
    public float FadeDuration = 1f;
    public float TimeToStart = 0f;
    public bool FadeOnStart = true;

    public UnityEvent OnComplete;
    SpriteRenderer _SR;
    void Start () {

        _SR = GetComponent<SpriteRenderer>();
        if (FadeOnStart) {
            Fade();
        }

    }

    public void Fade() {

        // The renderer is fetched again here because Fade can be called before Start has run.
        if (_SR == null)
            _SR = GetComponent<SpriteRenderer>();

        _SR.color = new Color(
            _SR.color.r,
            _SR.color.g,
            _SR.color.b,
            StartingValue
        );
        // The delay applies to the tween only; the starting alpha is set at once.
        _SR.DOFade(FinalValue, FadeDuration).SetDelay(TimeToStart).OnComplete(() => { if (OnComplete != null) OnComplete.Invoke(); });
    }

    public void SetColor(Color newColor) {
        if(!_SR)
            _SR = GetComponent<SpriteRenderer>();

        // DOKill(false) stops the fade without jumping to its end, so the tween can't overwrite
        // the new colour afterwards.
        _SR.DOKill(false);

        _SR.color = newColor;
    }
}

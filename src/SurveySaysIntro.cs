/*
 * When enabled, rewinds the logo animation, waits 0.75 s and plays it. When disabled, it cancels
 * that pending start and moves the logo back to y = 902.
 */
using System.Collections;
using UnityEngine;

public class SurveySaysIntro : MonoBehaviour
{
    public Animation LogoAnim;

    private Coroutine _ShowLogoRoutine;

    void OnEnable()
    {
        _ShowLogoRoutine = StartCoroutine(ShowLogo());
    }

    void OnDisable()
    {
        // Uses world position, keeping this object's x and z, so the logo is back in place for the
        // next enable.
        LogoAnim.transform.position = new Vector3(transform.position.x, 902, transform.position.z);
        if (_ShowLogoRoutine != null)
        {
            StopCoroutine(_ShowLogoRoutine);
            _ShowLogoRoutine = null;
        }
    }

    IEnumerator ShowLogo()
    {
        LogoAnim.Rewind();
        yield return Yielders.Seconds(0.75f);
        LogoAnim.Play();
    }
}

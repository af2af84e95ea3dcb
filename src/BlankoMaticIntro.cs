/*
 * Each time the object is enabled, rewinds the logo animation and plays it after 0.75 seconds. On
 * disable, moves the logo to x = -1836 at this object's y and z.
 */
using System.Collections;
using UnityEngine;

public class BlankoMaticIntro : MonoBehaviour
{
	public Animation LogoAnim;

	private void OnEnable()
	{
		StartCoroutine(ShowLogo());
	}

	private void OnDisable()
	{
		LogoAnim.transform.position = new Vector3(-1836f, base.transform.position.y, base.transform.position.z);
		StopCoroutine(ShowLogo());
	}

    private IEnumerator ShowLogo()
    {
        LogoAnim.Rewind();
        yield return Yielders.Seconds(0.75f);
        LogoAnim.Play();
    }
}

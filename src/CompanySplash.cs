/*
 * Plays a given clip once at 0.7 volume and, on request, swaps the sign image to SignOnSprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompanySplash : MonoBehaviour {
    public AudioSource Audio;
    public Sprite SignOnSprite;
    public Image Sign;

	public void PlaySound(AudioClip clip)
    {
        Audio.PlayOneShot(clip, 0.7f);
    }

    public void SetSignSprite()
    {
        Sign.sprite = SignOnSprite;
    }
}

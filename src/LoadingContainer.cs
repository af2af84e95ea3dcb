/*
 * Starts and stops one loading screen's visuals: Show activates the object, then every sequence
 * and the optional intro animation; Hide stops them in the same order before deactivating the
 * object.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class LoadingContainer : MonoBehaviour
{
    public SequenceActivate[] Sequences;
    public Animation IntroAnim;

    public void Show()
    {
        gameObject.SetActive(true);
        foreach (var sequence in Sequences)
        {
            sequence.Activate();
        }

        if (IntroAnim != null)
        {
            IntroAnim.Play();
        }
    }

    public void Hide()
    {
        foreach (var sequence in Sequences)
        {
            sequence.Deactivate();
        }

        if (IntroAnim != null)
        {
            IntroAnim.Stop();
        }

        gameObject.SetActive(false);
    }
}

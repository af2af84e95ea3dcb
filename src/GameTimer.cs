/*
 * Displays a two-digit time with sprite digits and can shake or hide it with DOTween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour
{
    public Sprite[] Nixies;
    public Image[] Digits;

    public void Show()
    {
        transform.localRotation = Quaternion.identity;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        transform.DOKill();
        gameObject.SetActive(false);
    }

    public void SetTime(int timer)
    {
        // Digits[0] holds ones and Digits[1] tens, so 37 shows Nixies[7] then Nixies[3]; values
        // from 0 to 99 fit.
        Digits[0].sprite = Nixies[timer % 10];
        Digits[1].sprite = Nixies[timer / 10];
    }

    public void Shake(float duration)
    {
        transform.GetChild(0).DOShakeRotation(duration, new Vector3(0f, 0f, 10f), 50);
    }
}

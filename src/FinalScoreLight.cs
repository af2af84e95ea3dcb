/*
 * Switches between an off image and an on image, showing one and hiding the other; Start sets the
 * off state.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinalScoreLight : MonoBehaviour
{
	[SerializeField] private Image _OffImage;
	[SerializeField] private Image _OnImage;

	private void Start()
	{
        ActivateLights(false);
	}

    public void ActivateLights(bool active)
    {
		_OffImage.gameObject.SetActive(!active);
		_OnImage.gameObject.SetActive(active);
	}
}

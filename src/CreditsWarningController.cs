/*
 * Confirms leaving for the credits: Open shows the popup, and Yes closes it before
 * MenuPopupController loads the credits scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CreditsWarningController : MonoBehaviour {
	[SerializeField] private Popup _Popup;

    public void Open(NavigationHelper previousNavigation)
    {
		_Popup.Open(previousNavigation);
	}

    public void HandleYesClick()
    {
		_Popup.Close();
		MenuPopupController.Instance.LoadCredits();
	}
}

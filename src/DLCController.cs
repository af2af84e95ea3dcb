/*
 * Shows a DLC popup whose purchase button is enabled only while dlc1 is not yet bought, checked
 * each time the popup is about to open.
 */
using UnityEngine;
using UnityEngine.UI;

public class DLCController : MonoBehaviour
{
	[SerializeField] private Popup _Popup;
	[SerializeField] private Button _DLC1Button;

    private void Awake()
    {
		// Paired with the removal in OnDestroy.
		_Popup.PopupWillOpen += HandlePopupWillOpen;
	}

	private void OnDestroy()
	{
		_Popup.PopupWillOpen -= HandlePopupWillOpen;
	}

	public void OpenPopup()
    {
        _Popup.Open();
    }

    public void PurchaseDLC1()
    {
        DLCManager.Instance.PurchaseDLC("dlc1");
    }

	private void HandlePopupWillOpen(Popup popup)
	{
		_DLC1Button.interactable = !DLCManager.Instance.IsDLCPurchased("dlc1");
	}
}

/*
 * Opens and closes a scaled, faded dialog and reports each stage through events, keeping
 * PopupManager's stack and input focus in step. Open and Close each guard against repeats, tell
 * the manager, toggle the backdrop and restart the animation coroutine. IsOpen turns true at once
 * on open but false only when the closing animation ends, and the helper given to Open gets focus
 * back after closing.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

public class Popup : MonoBehaviour
{
    public Transform Container;
    public Transform Backdrop;
    public NavigationHelper Navigation;
	
    public bool IsOpen { get; private set; }
	public bool HasFocus { get { return NavigationHelper.CurrentHelper == Navigation; } }

	public delegate void PopupDelegate(Popup popup);
	public event PopupDelegate PopupWillOpen = delegate { };
	public event PopupDelegate PopupWillClose = delegate { };
	public event PopupDelegate PopupDidOpen = delegate { };
	public event PopupDelegate PopupDidClose = delegate { };

	private bool _Closing;

    public void Open(NavigationHelper prevNav = null)
    {
        // A second Open while open, even mid-close, does nothing, because IsOpen stays true until
        // CloseCoroutine finishes.
        if (!IsOpen)
        {
            IsOpen = true;
            _Closing = false;

            PopupWillOpen(this);
            // The manager hides the backdrop of the popup below this one.
            PopupManager.Instance.PopupOpened(this);

            if (Backdrop)
            {
                Backdrop.gameObject.SetActive(true);
            }

            if (Navigation)
            {
				Navigation.PreviousNavigation = prevNav;
            }

            StopAllCoroutines();
            StartCoroutine(OpenCoroutine());
        }
    }

    public void Close()
    {
        // _Closing makes a repeated Close during the animation do nothing, so the manager's stack
        // is popped once per open.
        if (IsOpen && !_Closing)
        {
            PopupWillClose(this);
            _Closing = true;

            PopupManager.Instance.PopupClosed();

            if (Backdrop)
            {
                Backdrop.gameObject.SetActive(false);
            }

            StopAllCoroutines();
            StartCoroutine(CloseCoroutine());
        }
    }

    protected virtual IEnumerator OpenCoroutine()
    {
        Container.gameObject.SetActive(true);

        Container.localScale = Vector3.zero;
        Container.DOScale(1f, 0.3f);

        var containerGroup = Container.GetComponent<CanvasGroup>();
        if (containerGroup != null)
        {
            containerGroup.alpha = 0;
            containerGroup.DOFade(1f, 0.3f);
        }

        yield return Yielders.Seconds(0.3f);

        if (Navigation != null)
        {
            // Selection waits for the 0.3 second animation to end.
            Navigation.Select();
        }

        PopupDidOpen(this);
    }

    protected virtual IEnumerator CloseCoroutine()
    {
		foreach(SettingsLight settingsLight in GetComponentsInChildren<SettingsLight>())
		{
			// Each SettingsLight child is deselected before the popup shrinks.
			settingsLight.OnDeselect(null);
		}

        Container.DOScale(0f, 0.3f);

		var containerGroup = Container.GetComponent<CanvasGroup>();
		if (containerGroup != null)
		{
			containerGroup.alpha = 1;
			containerGroup.DOFade(0f, 0.3f);
		}

		yield return Yielders.Seconds(0.3f);

        Container.gameObject.SetActive(false);

		IsOpen = false;
        _Closing = false;

		if (Navigation)
		{
			// Focus returns to the helper passed to Open once the popup is hidden.
			Navigation.LoseFocus();
		}

		PopupDidClose(this);
    }
}

/*
 * Tracks open popups on a stack, treating the top one as active: opening pushes it and hides the
 * backdrop of the one below, closing pops and reshows the new top's backdrop, and UICancel from
 * player 0 closes the active popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class PopupManager : Singleton<PopupManager>
{
	public bool IsPopupOpen { get { return _ActivePopup; } }

	private Stack<Popup> _OpenPopups = new Stack<Popup>();
	private Popup _ActivePopup;
	private Player _PlayerController;

	private void Start()
	{
		_PlayerController = ReInput.players.GetPlayer(0);
	}

	private void Update()
	{
		if (_ActivePopup && _PlayerController.GetButtonDown("UICancel"))
		{
			_ActivePopup.Close();
		}
	}

	public void PopupOpened(Popup popup)
	{
		// Hides the backdrop of the popup below; the new one shows its own.
		SetTopPopupBackdropActive(false);
		_OpenPopups.Push(popup);
		_ActivePopup = popup;
	}

	public void PopupClosed()
	{
		// Pops the top whichever popup called; Popup.Close calls this once per open.
		_OpenPopups.Pop();
		if (_OpenPopups.Count > 0)
		{
			_ActivePopup = _OpenPopups.Peek();
		}
		else
		{
			_ActivePopup = null;
		}
		SetTopPopupBackdropActive(true);
	}

	private void SetTopPopupBackdropActive(bool active)
	{
		if (_OpenPopups.Count > 0)
		{
			var activePopup = _OpenPopups.Peek();
			if (activePopup.Backdrop)
			{
				activePopup.Backdrop.gameObject.SetActive(active);
			}
		}
	}
}

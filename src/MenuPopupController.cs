/*
 * Runs the in-game menu popup: it sets which buttons work for the current state, closes on cancel
 * or pause from player 0, and routes to settings, credits, the lobby, quitting and pruning users.
 * Init picks the PC layout and takes its first child's Button as the button selected on open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Rewired;

public class MenuPopupController : Singleton<MenuPopupController>
{
	[Header("Menu Components")]
	[SerializeField] private GameObject _ConsoleContainer;
	[SerializeField] private GameObject _PCContainer;
	[SerializeField] private Button _PCBackToLobby;
	[SerializeField] private Button _ConsoleBackToLobby;
	[SerializeField] private Button _KickUsers;
	[SerializeField] private Button _KickUsersConsole;
	[SerializeField] private CreditsWarningController _CreditsWarningController;

	public bool IsOpen { get { return _Popup.IsOpen; } }

	private Popup _Popup;
	private Button _StartingButton;
	private Player _PlayerController;

	protected override void Init()
	{
		_Popup = GetComponent<Popup>();
		_PCContainer.SetActive(true);
		_ConsoleContainer.SetActive(false);
		// Needs the PC container to have at least one child, and that first child must carry a
		// Button.
		_StartingButton = _PCContainer.transform.GetChild(0).GetComponent<Button>();
		_PlayerController = ReInput.players.GetPlayer(0);
		base.Init();
	}

	private void Update()
	{
		// Reacts only while this popup is open and holds navigation focus, so a popup opened over
		// it, such as settings, gets the input instead.
		if (_Popup.IsOpen && _Popup.HasFocus)
		{
			if (_PlayerController.GetButtonDown("UICancel") || _PlayerController.GetButtonDown("Pause"))
			{
				OnClosePressed();
			}
		}
	}

	public void OpenPopup(NavigationHelper prevNav = null)
	{
		// Reset on every open so selection starts again at the first PC button.
		GetComponent<NavigationHelper>().Selectable = _StartingButton;

		if (!GameManager.Instance.IsInGame)
		{
			_PCBackToLobby.interactable = false;
			_ConsoleBackToLobby.interactable = false;
			_KickUsers.interactable = true;
			_KickUsersConsole.interactable = true;
		}
		else
		{
			_PCBackToLobby.interactable = true;
			_ConsoleBackToLobby.interactable = true;

			// With MinimumUsers 3, three users disable kicking and four enable it.
			if (UserManager.Instance.Users.Count <= UserManager.Instance.MinimumUsers)
			{
				_KickUsers.interactable = false;
				_KickUsersConsole.interactable = false;
			}
			else
			{
				_KickUsers.interactable = true;
				_KickUsersConsole.interactable = true;
			}
		}
		
		_Popup.Open(prevNav);
	}

	public void OnBackToLobbyPressed()
	{
		if (!GameManager.Instance.IsInGame)
		{
			return;
		}

		_Popup.Close();
		// Started on GameManager rather than here, so the coroutine runs on that object and not on
		// this popup.
		GameManager.Instance.StartCoroutine(GameManager.Instance.BackToLobby());
	}

	public void OnClosePressed()
	{
		_Popup.Close();
	}

	public void OnSettingsPressed()
	{
		SettingsController.Instance.OpenPopup(GetComponent<NavigationHelper>());
	}

	public void OnQuitPressed()
	{
		_Popup.Close();
		WebSocketsManager.Instance.DestroyRoom(true);
		SteamManager.Shutdown();
		Application.Quit();
	}

    public void OnKickUsersPressed()
    {
		UserManager.Instance.PruneInactiveUsers();
		_Popup.Close();
    }

	public void OnCreditsPressed()
	{
		// Round 0 goes straight to credits; later rounds ask for confirmation first.
		if (GameManager.Instance.CurrentRound == 0)
		{
			LoadCredits();
		}
		else
		{
			_CreditsWarningController.Open(GetComponent<NavigationHelper>());
		}
	}

	public void LoadCredits()
	{
        _Popup.Close();
		AudioManager.Instance.StopTitleMusic();
		AudioManager.Instance.StopAllSounds();
		AudioManager.Instance.StopAllCoroutines();
		AudioManager.Instance.StopMusic();
		SceneLoader.Instance.LoadScene("Credits", Color.black, 0, false);
	}
}

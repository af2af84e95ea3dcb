/*
 * Shows one error message at a time in a popup and, after a lost room connection, asks the server
 * which sockets are still connected. ShowErrorAndWait waits for any open error to close before
 * filling and opening the popup, then waits again until it closes; DidPressContinue tells the
 * caller whether Continue closed it. CheckForRoomDisconnection reconnects, sends
 * game.findConnections and waits on a flag that HandleMessageReceived clears when
 * server.foundConnections arrives, after marking absent remote users as disconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using TMPro;

[RequireComponent(typeof(Popup))]
public class ErrorController : Singleton<ErrorController>
{
	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI MessageText;

	public bool IsOpen { get { return _Popup.IsOpen; } }
	public bool DidPressContinue { get; private set; }

	private Popup _Popup;
	private bool _WaitingForFoundConnections = false;

	void Start()
	{
		_Popup = GetComponent<Popup>();
		WebSocketsManager.Instance.RegisterCallback(HandleMessageReceived);
		WebSocketsManager.Instance.RegisterEvent("server.foundConnections");
	}

	protected override void OnWillBeDestroyed()
	{
		base.OnWillBeDestroyed();
		if (WebSocketsManager.Initialized)
		{
			WebSocketsManager.Instance.UnregisterCallback(HandleMessageReceived);
			WebSocketsManager.Instance.UnregisterEvent("server.foundConnections");
		}
	}

	public void ShowError(string errorTitle, string errorMessage, NavigationHelper previousNavigationHelper = null)
	{
		StartCoroutine(ShowErrorAndWait(errorTitle, errorMessage, previousNavigationHelper));
	}

	public IEnumerator ShowErrorAndWait(string errorTitle, string errorMessage, NavigationHelper previousNavigationHelper = null)
	{
		while (_Popup.IsOpen)
		{
			yield return null;
		}

		// Reset before opening, so a close by any path other than ContinueGame leaves it false.
		DidPressContinue = false;
		TitleText.text = errorTitle;
		MessageText.text = errorMessage;
		_Popup.Open(previousNavigationHelper);

		while (_Popup.IsOpen)
		{
			yield return null;
		}
	}

	public void ContinueGame()
	{
		DidPressContinue = true;
		_Popup.Close();
	}

	public IEnumerator CheckForRoomDisconnection()
	{
		if (WebSocketsManager.Instance.CurrentRoomState == WebSocketsManager.RoomState.None)
		{
			yield return WebSocketsManager.Instance.AttemptRoomReconnection();
			_WaitingForFoundConnections = true;

			JSONObject findConnectionsJSON = new JSONObject();
			findConnectionsJSON.AddField("room", WebSocketsManager.Instance.RoomCode);
			WebSocketsManager.Instance.SendEvent("game.findConnections", findConnectionsJSON);

			while (_WaitingForFoundConnections)
			{
				yield return null;
			}
		}
	}

	private void HandleMessageReceived(string eventName, JSONObject jsonObject)
	{
		if (eventName.Equals("server.foundConnections"))
		{
			JSONObject connections = jsonObject["connections"];
			List<string> connectionIds = new List<string>();
			for (int i = 0; i < connections.Count; i++)
			{
				// Socket ids are compared with every "/#" removed, so "/#abc" becomes "abc".
				connectionIds.Add(connections[i].str.Replace("/#", string.Empty));
			}

			for (int i = 0; i < UserManager.Instance.Users.Count; i++)
			{
				var user = UserManager.Instance.Users[i];
				// Local users are never marked, whatever the list holds; remote users whose socket
				// id is absent become Disconnected.
				if (!connectionIds.Contains(user.SocketID) && user.CurrentState != UserManager.User.State.Local)
				{
					user.CurrentState = UserManager.User.State.Disconnected;
				}
			}
			_WaitingForFoundConnections = false;
		}
	}
}

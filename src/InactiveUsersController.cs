/*
 * Lists remote users who have been disconnected for at least two rounds and holds a popup open
 * until they are dealt with. CheckForInactiveUsers rebuilds the rows keyed by user ID, opens the
 * popup if any exist and yields until it closes. A reconnection removes that user's row and closes
 * the popup when none remain, and HandlePruneUsers prunes through UserManager and closes it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Popup))]
public class InactiveUsersController : Singleton<InactiveUsersController>
{
    public UserScore UserTemplate;
    public Transform UserContent;
    public bool IsOpen { get { return _Popup.IsOpen; } }

    private Dictionary<string, UserScore> _DisconnectedUsers = new Dictionary<string, UserScore>();
	private Popup _Popup;

	// Use this for initialization
	void Start ()
	{
        UserManager.Instance.OnUserReconnected += HandleUserReconnected;
        _Popup = GetComponent<Popup>();
	}

	private void OnDestroy()
	{
		if (UserManager.Initialized)
		{
			UserManager.Instance.OnUserReconnected -= HandleUserReconnected;
		}
	}

	public IEnumerator CheckForInactiveUsers()
    {
		// Rows of an earlier check (pruned or still disconnected players) are cleared first.
		foreach (UserScore row in _DisconnectedUsers.Values)
		{
			Destroy(row.gameObject);
		}
		_DisconnectedUsers.Clear();

		for (int i = 0; i < UserManager.Instance.Users.Count; i++)
        {
			UserManager.User user = UserManager.Instance.Users[i];
			// A Disconnected user with RoundsDisconnected 1 gets no row; at 2 or more it does.
			if (user.CurrentState == UserManager.User.State.Disconnected && user.RoundsDisconnected >= 2)
			{
                SpawnDisconnectedUser(user);
			}
		}

		if (_DisconnectedUsers.Count > 0)
		{
			_Popup.Open();
			while (_Popup.IsOpen)
			{
				yield return null;
			}
		}
    }

    public void HandlePruneUsers()
    {
        UserManager.Instance.PruneInactiveUsers();
        _Popup.Close();
    }

	private void SpawnDisconnectedUser(UserManager.User user)
	{
		GameObject userObject = Instantiate(UserTemplate.gameObject);
		userObject.SetActive(true);
		userObject.transform.SetParent(UserContent, false);
		userObject.transform.localScale = Vector3.one;
		UserScore userScore = userObject.GetComponent<UserScore>();
		userScore.SetUser(user);
        // The index is read after parenting, so the first row under an empty UserContent gets 0.
        userScore.SetIndex(UserContent.childCount - 1);
		// Keyed by user ID so HandleUserReconnected can find and destroy the row.
		_DisconnectedUsers.Add(user.ID, userScore);
	}

    private void HandleUserReconnected(UserManager.User user)
    {
		if (_DisconnectedUsers.ContainsKey(user.ID))
		{
            Destroy(_DisconnectedUsers[user.ID].gameObject);
            _DisconnectedUsers.Remove(user.ID);
            if (_DisconnectedUsers.Count == 0)
            {
                _Popup.Close();
            }
		}
    }

	private void HandleUserDisconnected(UserManager.User user)
	{
        SpawnDisconnectedUser(user);
	}
}

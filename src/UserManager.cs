/*
 * Tracks the players (User) and spectators of one room from socket messages relayed by
 * WebSocketsManager. Start subscribes HandleMessageReceived and four user.* event names.
 * HandleMessageReceived answers state requests, checks spectator and password logins, adds or
 * restores players on join and marks them Disconnected on leave. A disconnected player stays in
 * Users until PruneInactiveUsers moves it to _DisconnectedUsers. A later join naming its ID can
 * restore it from either list. Changes are announced through the OnUser* and OnSpectator* events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserManager : Singleton<UserManager>
{
    /// <summary>
    /// The join cap counts users in both the Active and Disconnected states, so a disconnected
    /// player still holds a seat until pruned.
    /// </summary>
    public const int MaximumActiveUsers = 6;
    public const int MaximumSpectatorCount = 1000;

    /// <summary>
    /// Static, so the counter is shared by every instance and is not reset by ClearAllUsers. IDs
    /// are handed out as "1", "2", … and it only advances when a new user is actually added.
    /// </summary>
    private static int CurrentUserID = 1;

    /// <summary>
    /// Users removed by PruneInactiveUsers; they are still listed to clients by GenerateUserState
    /// and can be restored by a join naming their ID.
    /// </summary>
    private List<User> _DisconnectedUsers = new List<User>();

    #region Properties
    public List<User> Users { get; private set; }
    public List<Spectator> Spectators { get; private set; }
    /// <summary>
    /// One player is enough in a development build; otherwise three are required.
    /// </summary>
    public int MinimumUsers
    {
        get
        {
            if (UnityEngine.Debug.isDebugBuild)
                return 1;

            return 3;
        }
    }
    #endregion

    #region Routines
    protected override void Init()
    {
        base.Init();

        Users = new List<User>();
        Spectators = new List<Spectator>();
    }

    private void Start()
    {
        Singleton<WebSocketsManager>.Instance.RegisterCallback(HandleMessageReceived);
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.requestUserState");
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.joinRoom");
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.leaveRoom");
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.loginRoom");
    }

    /// <summary>
    /// Each unregister call is skipped when the WebSocketsManager singleton is not initialized.
    /// </summary>
    protected override void OnWillBeDestroyed()
    {
        Users.Clear();

        if (Singleton<WebSocketsManager>.Initialized)
            Singleton<WebSocketsManager>.Instance.UnregisterCallback(HandleMessageReceived);

        if (Singleton<WebSocketsManager>.Initialized)
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.requestUserState");

        if (Singleton<WebSocketsManager>.Initialized)
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.joinRoom");

        if (Singleton<WebSocketsManager>.Initialized)
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.leaveRoom");

        if (Singleton<WebSocketsManager>.Initialized)
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.loginRoom");
    }

    public User FindUser(string userID)
    {
        // Returns null when no user matches; userID must not be null because Equals is called on
        // it.
        return Users.Find(x => userID.Equals(x.ID));
    }

    public User FindDisconnectedUser(string userID)
    {
        return _DisconnectedUsers.Find(x => userID.Equals(x.ID));
    }

    /// <summary>
    /// Exact match on the stored socket ID; new users start with an empty SocketID, not null, so
    /// the call on x.SocketID does not fail for them.
    /// </summary>
    public User FindUserWithSocket(string socketID)
    {
        return Users.Find(x => x.SocketID.Equals(socketID));
    }

    public Spectator FindSpectatorWithSocket(string socketID)
    {
        // Matches when the stored SocketID is contained in the given ID, so a substring match also
        // counts, not only an exact one.
        return Spectators.Find(x => socketID.Contains(x.SocketID));
    }

    public void PruneInactiveUsers()
    {
        // Snapshot taken before RemoveAll so the removed users can still be walked, in their
        // original order, to move them to the pruned list and raise OnUserPruned for each.
        List<User> users = new List<User>(Users);
        Users.RemoveAll(x => x.CurrentState == User.State.Disconnected);

        for (int i = 0; i < users.Count; i++)
        {
            User user = users[i];
            if (user != null && user.CurrentState == User.State.Disconnected)
            {
                _DisconnectedUsers.Add(user);

                // send user pruned event
                if (OnUserPruned != null)
                    OnUserPruned(user);
            }

        }
    }

    public void ClearAllUsers()
    {
        _DisconnectedUsers.Clear();
        Users.Clear();
    }

    public void ClearPrunedUsers()
    {
        _DisconnectedUsers.Clear();
    }

    /// <summary>
    /// Besides dropping every spectator, resets the reaction counts of all users in both the active
    /// and the pruned list.
    /// </summary>
    public void ClearSpectators()
    {
        Spectators.Clear();

        for (int i = 0; i < Users.Count; i++)
        {
            Users[i].Reactions.Clear();
        }

        for (int i = 0; i < _DisconnectedUsers.Count; i++)
        {
            _DisconnectedUsers[i].Reactions.Clear();
        }
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Receives every socket event forwarded by WebSocketsManager, so names other than the four
    /// user.* events fall through untouched.
    /// </summary>
    private void HandleMessageReceived(String messageID, JSONObject jsonObject)
    {
        if (messageID.Equals("user.requestUserState"))
        {
            // inform the user of the current room state
            bool passwordRequired = !String.IsNullOrEmpty(GameManager.Instance.PasswordToJoin);
            // When a password or spectator mode is set, the client is asked to log in first (it
            // answers with user.loginRoom) instead of getting the room state directly.
            if (GameManager.Instance.SpectatorMode || passwordRequired)
            {
                JSONObject safety = new JSONObject();
                safety["requirePassword"] = new JSONObject(passwordRequired);
                safety["allowSpectators"] = new JSONObject(GameManager.Instance.SpectatorMode);
                // The "id" field carries the sender's socket ID and addresses the reply to that
                // client.
                WebSocketsManager.Instance.SendEvent("game.requestLogin", jsonObject["id"].str, safety);
            }
            else
            {
                JSONObject jsonReply = GenerateUserState();
                WebSocketsManager.Instance.SendEvent("game.userState", jsonObject["id"].str, jsonReply);
            }
        }
        else if (messageID.Equals("user.loginRoom"))
        {
            // user has confirmed their login details
            bool isSpectator = false;
            // The defaults set just above remain when the field is absent: a missing flag means a
            // player login and a missing password means an empty one.
            jsonObject.GetField(ref isSpectator, "isSpectator");

            string password = "";
            jsonObject.GetField(ref password, "password");

            if (isSpectator)
            {
                if (Spectators.Count < MaximumSpectatorCount)
                {
                    // add the user as a spectator
                    Spectator spectator = new Spectator();
                    spectator.SocketID = jsonObject["id"].str;

                    // A spectator already registered for this socket is not added again and gets
                    // no reply.
                    if (FindSpectatorWithSocket(spectator.SocketID) == null)
                    {
                        Spectators.Add(spectator);

                        // report spectator connection
                        OnSpectatorConnected(spectator);

                        // inform the user of the current room state
                        WebSocketsManager.Instance.SendEvent("game.spectatorJoinSuccess", spectator.SocketID, new JSONObject());
                    }
                }
                else
                {
                    SendUserJoinFailureMessage(jsonObject["id"].str, "This room has reached the maximum number of spectators.");
                }
            }
            else if (String.IsNullOrEmpty(GameManager.Instance.PasswordToJoin))
            {
                // inform the user of the current room state
                JSONObject jsonReply = GenerateUserState();
                WebSocketsManager.Instance.SendEvent("game.userState", jsonObject["id"].str, jsonReply);
            }
            else
            {
                // check that the correct password was given
                if (GameManager.Instance.PasswordToJoin.Equals(password))
                {
                    JSONObject jsonReply = GenerateUserState();
                    WebSocketsManager.Instance.SendEvent("game.userState", jsonObject["id"].str, jsonReply);
                }
                else
                {
                    SendUserJoinFailureMessage(jsonObject["id"].str, "The password you gave was invalid.");
                }
            }
        }
        else if (messageID.Equals("user.joinRoom"))
        {
            // find an inactive user for this connection
            User inactivatedUser = null;
            // Only searches Users, not the pruned list; a match here lets a returning player in
            // even when the room is full.
            if (jsonObject.HasField("inactiveID"))
            {
                inactivatedUser = Users.Find(x => x.ID == jsonObject["inactiveID"].str);
            }

            // has the room reached its maximum user capacity?
            var activeUsers = Users.FindAll(x => x.CurrentState == User.State.Active || x.CurrentState == User.State.Disconnected);
            if (activeUsers.Count >= MaximumActiveUsers && inactivatedUser == null)
            {
                SendUserJoinFailureMessage(jsonObject["id"].str, "This room has reached the maximum number of active users.");
                return;
            }


            if (jsonObject["inactiveID"] == null)
            {
                // add a new user
                User user = new User(CurrentUserID.ToString(), jsonObject["name"].str);
                user.SocketID = jsonObject["id"].str;

                // A second join from the same socket is ignored: no user, no reply and no counter
                // increment.
                if (FindUserWithSocket(user.SocketID) == null)
                {
                    Users.Add(user);

                    // report user connection
                    OnUserConnected(user);

                    // only increment the current user id if a new user is added
                    ++CurrentUserID;

                    // inform the user of the current room state
                    JSONObject jsonReply = new JSONObject(JSONObject.Type.OBJECT);
                    jsonReply.AddField("userID", user.ID);

                    WebSocketsManager.Instance.SendEvent("game.userJoinSuccess", user.SocketID, jsonReply);
                }
            }
            else
            {
                // Looks in Users first; stillConnected means the user is still in that list
                // (possibly Disconnected), so it must not be added a second time.
                User foundUser = FindUser(jsonObject["inactiveID"].str);
                bool stillConnected = false;
                if (foundUser == null)
                {
                    foundUser = FindDisconnectedUser(jsonObject["inactiveID"].str);
                }
                else
                {
                    stillConnected = true;
                }

                if (foundUser != null)
                {
                    // is the user already active? if so, don't let the duplicate user to connect
                    if (foundUser.CurrentState == User.State.Active && jsonObject["reconnect"] == null)
                    {
                        SendUserJoinFailureMessage(jsonObject["id"].str, "This user is already active.");
                        return;
                    }

                    // Restoring: drop it from the pruned list, mark it Active, reset its
                    // disconnected-round count and bind the new socket. Only a user that had been
                    // pruned is put back into Users.
                    _DisconnectedUsers.RemoveAll(x => x.ID == foundUser.ID);
                    foundUser.CurrentState = User.State.Active;
                    foundUser.RoundsDisconnected = 0;
                    foundUser.SocketID = jsonObject["id"].str;
                    if (!stillConnected)
                    {
                        Users.Add(foundUser);
                    }

                    // report user reconnection
                    OnUserReconnected(foundUser);

                    // acknowledge the user with their new id
                    JSONObject jsonReply = new JSONObject(JSONObject.Type.OBJECT);
                    jsonReply.AddField("id", jsonObject["id"].str);
                    jsonReply.AddField("userID", foundUser.ID);

                    // Uses the overload without a socket argument; the "id" field placed in the
                    // reply above addresses it instead. When inactiveID matches no user in either
                    // list, nothing is sent.
                    WebSocketsManager.Instance.SendEvent("game.userJoinSuccess", jsonReply);
                }
            }
        }
        else if (messageID.Equals("user.leaveRoom"))
        {
            // user is leaving the room
            String socketID = jsonObject["socket"].str;
            User user = FindUserWithSocket(socketID);
            if (user != null)
            {
                user.CurrentState = User.State.Disconnected;
                OnUserDisconnected(user);
            }
            else
            {
                Spectator spectator = FindSpectatorWithSocket(socketID);
                if (spectator != null)
                {
                    Spectators.Remove(spectator);

                    // spectator disconnection
                    OnSpectatorDisconnected(spectator);
                }
            }
        }
    }
    #endregion

    #region Public
    private void SendUserJoinFailureMessage(String socketID, String message)
    {
        JSONObject jsonReply = new JSONObject(JSONObject.Type.OBJECT);
        jsonReply.AddField("message", message);
        WebSocketsManager.Instance.SendEvent("game.userJoinFailure", socketID, jsonReply);
    }

    /// <summary>
    /// inactiveUsers lists Disconnected users still in Users, then all pruned users, while
    /// activeUsers is the full Users count. For example, 3 Active, 1 Disconnected and 2 pruned
    /// users give 3 inactive entries and activeUsers = 4.
    /// </summary>
    private JSONObject GenerateUserState()
    {
        // generate simple user data to be sent to new users
        JSONObject jsonData = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject inactiveUsers = new JSONObject(JSONObject.Type.ARRAY);
        jsonData.AddField("inactiveUsers", inactiveUsers);

        for (int i = 0; i < Users.Count; i++)
        {
            User user = Users[i];
            User.State state = user.CurrentState;
            if (state == User.State.Disconnected)
            {
                JSONObject inactiveObject = new JSONObject(JSONObject.Type.OBJECT);
                inactiveUsers.Add(inactiveObject);

                inactiveObject.AddField("id", user.ID);
                inactiveObject.AddField("name", user.Name);
                inactiveObject.AddField("score", user.Score);
            }
        }

        for (int i = 0; i < _DisconnectedUsers.Count; i++)
        {
            JSONObject inactiveObject = new JSONObject(JSONObject.Type.OBJECT);
            inactiveUsers.Add(inactiveObject);

            User user = _DisconnectedUsers[i];
            inactiveObject.AddField("id", user.ID);
            inactiveObject.AddField("name", user.Name);
            inactiveObject.AddField("score", user.Score);
        }

        jsonData.AddField("activeUsers", Users.Count);

        return jsonData;
    }
    #endregion

    #region UserServices
    /// <summary>
    /// A player in the room; ID and Name are fixed by the constructor, while SocketID and
    /// CurrentState change as the player leaves and rejoins.
    /// </summary>
    public class User
    {
        public enum State : int
        {
            Active = 0,
            Disconnected = 1,
            Local = 2
        }

        public enum Reaction : int
        {
            Eww = 0,
            Lol = 1,
            Offensive = 2
        }

        #region Properties
        public String ID { get; private set; }
        public String Name { get; private set; }
        public String SocketID { get; set; }
        public int Score { get; set; }
        public State CurrentState { get; set; }
        public Dictionary<Reaction, int> Reactions { get; private set; }
        /// <summary>
        /// Sum of all per-kind counts, for example Eww 2 and Lol 3 give 5; 0 when no reactions are
        /// recorded.
        /// </summary>
        public int TotalReactions
        {
            get
            {
                int reactionCount = 0;
                foreach (var pair in Reactions)
                {
                    reactionCount += pair.Value;
                }

                return reactionCount;
            }
        }
        /// <summary>
        /// Reset to 0 when the user rejoins.
        /// </summary>
        public int RoundsDisconnected { get; set; }
        #endregion

        #region Routines
        /// <summary>
        /// A new user starts Active with an empty socket ID and no reactions.
        /// </summary>
        public User(String id, String name)
        {
            ID = id;
            Name = name;
            SocketID = String.Empty;
            CurrentState = State.Active;
            Reactions = new Dictionary<Reaction, int>();
        }
        #endregion

        #region Public
        /// <summary>
        /// The first reaction of a kind inserts a count of 1; later ones increment it.
        /// </summary>
        public void AddReaction(Reaction reaction)
        {
            if (Reactions.ContainsKey(reaction))
            {
                Reactions[reaction]++;
            }
            else
            {
                Reactions.Add(reaction, 1);
            }
        }
        #endregion
    }

    public class Spectator
    {
        public String SocketID { get; set; }
    }
    #endregion

    #region Delegates
    public delegate void UserDelegate(User user);
    /// <summary>
    /// Each event starts with an empty handler, so raising it inside this class with no subscribers
    /// does not throw.
    /// </summary>
    public event UserDelegate OnUserConnected = delegate { };
    public event UserDelegate OnUserDisconnected = delegate { };
    public event UserDelegate OnUserReconnected = delegate { };
    public event UserDelegate OnUserPruned = delegate { };

    public delegate void SpectatorDelegate(Spectator spectator);
    public event SpectatorDelegate OnSpectatorConnected = delegate { };
    public event SpectatorDelegate OnSpectatorDisconnected = delegate { };
    #endregion
}

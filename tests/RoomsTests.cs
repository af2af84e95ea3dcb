// Rooms and players (jobs 6, 7, 20): logins, joins, party progression, room expiry, errors, reconnection.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static UserManager.User;

public class RoomsTests
{
    static WebSocketsManager Sockets => WebSocketsManager.Instance;
    static UserManager Users => UserManager.Instance;

    // A phone's event to the game's room (unless the fields name one); returns the reply.
    internal static System.Text.Json.Nodes.JsonNode Ask(Phone phone, string eventName, string reply, params object[] fields)
    {
        // The room defaults to the game's current code; fields come as name, value pairs, and a
        // "room" pair overrides the default.
        var data = new Dictionary<string, object> { ["room"] = Sockets.RoomCode };
        for (int i = 0; i < fields.Length; i += 2) data[(string)fields[i]] = fields[i + 1];
        phone.Emit(eventName, data);
        return phone.WaitFor(reply);
    }

    /// <summary>
    /// Sends the event, waits for a join failure and returns its message.
    /// </summary>
    static string Refusal(Phone phone, string eventName, params object[] fields) => (string)Ask(phone, eventName, "game.userJoinFailure", fields)["message"];
    /// <summary>
    /// Rejoins as an inactive user by ID and returns the user ID that the success reply names.
    /// </summary>
    internal static string Rejoin(Phone phone, string userID) => (string)Ask(phone, "user.joinRoom", "game.userJoinSuccess", "inactiveID", userID)["userID"];

    /// <summary>
    /// Waits up to 20 s of real time for the socket's room to be ready, the scene to be active and
    /// the loading screen to be hidden.
    /// </summary>
    static void Ready(string scene) => World.RunRealTime(() => Sockets.CurrentRoomState == WebSocketsManager.RoomState.Ready
        && SceneManager.GetActiveScene().name == scene && !LoadingScreen.Instance.IsShowing, 20f, "a room in " + scene);

    static void Continue(string title)
    {
        // Waits for the error popup with this title, then continues the game past it.
        World.RunUntil(() => ErrorController.Instance.IsOpen && ErrorController.Instance.TitleText.text == title, 30f, title);
        ErrorController.Instance.ContinueGame();
    }

    [Fact]
    public void UserStateAndLoginFollowThePasswordAndSpectatorSettings()
    {
        string room = World.EnsureRoom();
        var gm = GameManager.Instance;
        // The saved password is put back at the end of the test.
        string password = gm.PasswordToJoin;
        Users.ClearAllUsers();
        using var phone = new Phone();
        // With no password and no inactive users, a user state request is answered directly with
        // an empty inactive list.
        Assert.Empty(Ask(phone, "user.requestUserState", "game.userState")["inactiveUsers"].AsArray());
        // With a password set, the same request is answered with a login request; a wrong password
        // is refused as invalid and the right one leads to the user state.
        gm.PasswordToJoin = "moon";
        var login = Ask(phone, "user.requestUserState", "game.requestLogin");
        Assert.True((bool)login["requirePassword"] && !(bool)login["allowSpectators"]);
        Assert.Contains("invalid", Refusal(phone, "user.loginRoom", "password", "sun"));
        Ask(phone, "user.loginRoom", "game.userState", "password", "moon");
        gm.PasswordToJoin = "";
        // With spectators allowed, a non-spectator login still gets the user state, while a
        // spectator login is accepted and recorded with the phone's socket ID.
        gm.SpectatorMode = true;
        login = Ask(phone, "user.requestUserState", "game.requestLogin");
        Assert.True(!(bool)login["requirePassword"] && (bool)login["allowSpectators"]);
        Ask(phone, "user.loginRoom", "game.userState", "isSpectator", false);
        Ask(phone, "user.loginRoom", "game.spectatorJoinSuccess", "isSpectator", true);
        var spectators = Users.Spectators;
        Assert.Equal(phone.Id, spectators.Single().SocketID);

        while (spectators.Count < UserManager.MaximumSpectatorCount) spectators.Add(new UserManager.Spectator { SocketID = "-" });
        // With the list filled to the maximum with placeholders marked "-", another spectator is
        // refused; the placeholders are then removed.
        using var late = new Phone();
        Assert.Contains("maximum number of spectators", Refusal(late, "user.loginRoom", "isSpectator", true));
        spectators.RemoveAll(s => s.SocketID == "-");
        // Leaving the room removes the spectator from the list.
        phone.Emit("user.leaveRoom", new { room });
        World.RunRealTime(() => spectators.Count == 0, 10f, "the spectator's leave");
        gm.SpectatorMode = false;
        gm.PasswordToJoin = password;
    }

    [Fact]
    public void JoinsStopAtSixRejoinsTakeBackTheirSeatAndActiveDuplicatesAreRefused()
    {
        string room = World.EnsureRoom();
        Users.ClearAllUsers();
        // Eight phones: six fill the seats, and two are kept for the refusal and the rejoins.
        var phones = Enumerable.Range(0, 8).Select(_ => new Phone()).ToArray();
        // IDs 1, 10, 11...: a lookup of "10" must not find "1".
        var counter = typeof(UserManager).GetField("CurrentUserID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        // The counter is set before the first join and set again before the second, so the first
        // two IDs differ only by a trailing digit.
        counter.SetValue(null, 1);
        var ids = phones.Take(6).Select((p, i) => { if (i == 1) counter.SetValue(null, 10); return p.Join(room, "P" + i); }).ToArray();
        var (extra, late) = (phones[6], phones[7]);
        // A seventh join is refused while six users are active.
        Assert.Contains("maximum number of active", Refusal(extra, "user.joinRoom", "name", "P6"));

        phones[0].Dispose();
        phones[1].Dispose();
        World.RunRealTime(() => Users.Users.Count(u => u.CurrentState == State.Disconnected) == 2, 10f, "two leaves");
        // A phone that was refused takes back the first seat through its inactive ID, becoming
        // active under the same ID with the new socket.
        Assert.Equal(ids[0], Rejoin(extra, ids[0]));
        Assert.Equal(State.Active, Users.FindUser(ids[0]).CurrentState);
        Assert.Equal(extra.Id, Users.FindUser(ids[0]).SocketID);
        // After pruning, the second user is still the one inactive user reported, with five
        // active, and can still rejoin.
        Users.PruneInactiveUsers();
        // Rejoining as a user who is still active is refused.
        Assert.Contains("already active", Refusal(late, "user.joinRoom", "inactiveID", ids[2]));
        var state = Ask(late, "user.requestUserState", "game.userState");
        Assert.Equal(ids[1], (string)state["inactiveUsers"].AsArray().Single()["id"]);
        Assert.Equal(5, (int)state["activeUsers"]);
        Assert.Equal(ids[1], Rejoin(late, ids[1]));
        Assert.Equal(6, Users.Users.Count(u => u.CurrentState == State.Active));
        // A still-active player's phone reconnecting gets in although the room is full.
        using var again = new Phone();
        // With the reconnect flag, a new socket takes over an active user's seat even though all
        // six seats are taken.
        Assert.Equal(ids[2], (string)Ask(again, "user.joinRoom", "game.userJoinSuccess", "inactiveID", ids[2], "reconnect", true)["userID"]);
        foreach (var phone in phones) phone.Dispose();
        Users.ClearAllUsers();
    }

    [Fact]
    public void AdvanceGameLoadsEachRoundsGameByModeAndCountsTheMiniGames()
    {
        World.EnsureRoom();
        var gm = GameManager.Instance;
        // Saved so the flag can be restored at the end of the test.
        bool newPlayer = gm.NewPlayer;
        var user = new UserManager.User("x", "X") { Score = 5 };
        user.AddReaction(Reaction.Lol);
        Users.Users.Add(user);
        gm.NewPlayer = true;
        // Resetting the party game clears the new-player flag, stores 1 under its save key, and
        // zeroes the user's score and reactions (5 + 1 becomes 0).
        gm.ResetPartyModeGame();
        Assert.False(gm.NewPlayer);
        Assert.Equal(1, SaveManager.Instance.GetInt(GameConstants.NewPlayer));
        Assert.Equal(0, user.Score + user.TotalReactions);
        Users.ClearAllUsers();

        string Advance(GameManager.GameMode mode)
        {
            gm.CurrentMode = mode;
            gm.AdvanceGame();
            World.RunUntil(() => !LoadingScreen.Instance.IsShowing, 30f, "the next game");
            return SceneManager.GetActiveScene().name;
        }
        // Resetting achievements makes the mini-games stat start from zero, so the first Party
        // advance brings it to 1.
        AchievementManager.Instance.ResetAchievementProgress();
        // Both the first Party advance and a Quick advance load SubTheTitle.
        Assert.Equal("SubTheTitle", Advance(GameManager.GameMode.Party));
        Assert.True(Steamworks.SteamUserStats.GetStat("MINI_GAMES_PLAYED", out int played) && played == 1);
        Assert.Equal("SubTheTitle", Advance(GameManager.GameMode.Quick));
        // The next six Party advances follow this exact scene order, and after them the final
        // round and in-game flags are set.
        Assert.Equal(new[] { "ExtraExtra", "BlankoMatic", "SubTheTitle", "ExtraExtra", "BlankoMatic", "SurveySays" },
            Enumerable.Range(2, 6).Select(_ => Advance(GameManager.GameMode.Party)).ToArray());
        Assert.True(gm.IsFinalRound && gm.IsInGame);
        // Debug mode loads the Debug scene.
        Assert.Equal("Debug", Advance(GameManager.GameMode.Debug));
        // Resetting the party game brings the round back to 0; the mode, in-game and new-player
        // flags are then restored by hand.
        gm.ResetPartyModeGame();
        Assert.Equal(0, gm.CurrentRound);
        gm.CurrentMode = GameManager.GameMode.None;
        gm.IsInGame = false;
        gm.NewPlayer = newPlayer;
    }

    [Fact]
    public void BackToLobbyAndRoomExpiryDestroyTheRoomClearThePlayersAndGetANewOne()
    {
        string first = World.EnsureRoom();
        using var phone = new Phone();
        phone.Join(first, "Ana");
        // A spectator is logged in to the first room before leaving for the lobby.
        GameManager.Instance.SpectatorMode = true;
        using var watcher = new Phone();
        Ask(watcher, "user.loginRoom", "game.spectatorJoinSuccess", "isSpectator", true);
        World.LoadScene("ExtraExtra");
        GameManager.Instance.IsInGame = true;
        // BackToLobby is a coroutine, so it runs on GameManager while Ready waits.
        GameManager.Instance.StartCoroutine(GameManager.Instance.BackToLobby());
        Ready("Lobby");
        string second = Sockets.RoomCode;
        // Ask now uses the new room code, so the spectator logs in again to the second room before
        // the spectators are cleared.
        Ask(watcher, "user.loginRoom", "game.spectatorJoinSuccess", "isSpectator", true);
        Users.ClearSpectators();
        GameManager.Instance.SpectatorMode = false;
        Assert.NotEqual(first, second);
        Assert.Empty(Users.Users);
        Assert.False(GameManager.Instance.IsInGame);
        // The server lists no connections left in the first room.
        Assert.Empty(Ask(phone, "game.findConnections", "server.foundConnections", "room", first)["connections"].AsArray());
        Assert.Contains(second, ((LobbyController)Object.FindObjectOfType(typeof(LobbyController))).RoomCodeText.text);

        World.LoadScene("ExtraExtra");
        // Moving the room's timestamp back 7190 s raises no error, while 7200 s back gives "Room
        // Expired", and continuing brings a new room in the lobby.
        int now = Kit.Get<int>(Sockets, "_CurrentTimestamp");
        Kit.Put(Sockets, "_CurrentTimestamp", now - 7190);
        EngineHost.RunFor(0.5f);
        Assert.False(ErrorController.Instance.IsOpen);
        Kit.Put(Sockets, "_CurrentTimestamp", now - 7200);
        Continue("Room Expired");
        Ready("Lobby");
        Assert.NotEqual(second, Sockets.RoomCode);
    }

    [Fact]
    public void ErrorsQueueAndConnectionRejoinAndRoomCreationFailuresShowTheirErrorsAndRetry()
    {
        string room = World.EnsureRoom();
        World.LoadScene("ExtraExtra");
        var socket = Sockets.GetComponent<SocketIO.SocketIOComponent>();
        string url = socket.url;
        // A short-lived phone destroys the game's room on the server, so the later rejoin of that
        // code fails.
        using (var phone = new Phone()) phone.Emit("game.destroyRoom", new { room });
        // The socket is closed and pointed at an address where the test expects no server, so the
        // reconnection attempt fails.
        socket.Close();
        socket.url = "http://127.0.0.1:9";
        EngineHost.RunFor(0.1f);
        // An error already open queues the later ones: "Queued" must be continued before
        // "Connection Failed" shows.
        ErrorController.Instance.ShowError("Queued", "first");
        Sockets.StartCoroutine(Sockets.AttemptRoomReconnection());
        EngineHost.RunFor(6f);
        Continue("Queued");
        Continue("Connection Failed");
        // Restoring the address reconnects the socket, but the room is gone, so the rejoin fails.
        socket.url = url;
        World.RunRealTime(() => Sockets.IsConnected, 10f, "the connection");
        Continue("Room Rejoin Failed");
        // The room code is cleared through reflection; once the room is ready again the scene is
        // still ExtraExtra, not the lobby.
        typeof(WebSocketsManager).GetProperty("RoomCode").SetValue(Sockets, null);
        Ready("ExtraExtra");

        // The room is dropped and the socket closed before a new room is asked for.
        Sockets.DestroyRoom(false);
        socket.Close();
        Sockets.RequestNewRoom();
        // An answer without a room code: after Continue the new request's answer is awaited.
        Host.Call(Sockets, "MessageCallback", new SocketIO.SocketIOEvent("server.requestedRoom", new JSONObject(JSONObject.Type.OBJECT)));
        Continue("Room Creation Failed");
        // For 1.5 s after Continue no error is open; a second "Room Creation Failed" follows, and
        // after it a room becomes ready without leaving ExtraExtra.
        EngineHost.RunFor(1.5f);
        Assert.False(ErrorController.Instance.IsOpen);
        Continue("Room Creation Failed");
        Ready("ExtraExtra");
    }

    [Theory]
    [InlineData("Lobby")]
    [InlineData("BlankoMatic")]
    public void AClosedSocketRejoinsTheRoomAndMarksTheMissingPlayersDisconnected(string scene)
    {
        string room = World.EnsureRoom();
        Users.ClearAllUsers();
        if (scene == "Lobby") LobbyTests.Lobby(); else World.LoadScene(scene);
        using var stays = new Phone();
        var goes = new Phone();
        var staying = Users.FindUser(stays.Join(room, "Ana"));
        var going = Users.FindUser(goes.Join(room, "Ben"));
        // Closing the game's socket while one phone leaves lets the check made on reconnection
        // mark that user disconnected, within 20 s.
        Sockets.GetComponent<SocketIO.SocketIOComponent>().Close();
        goes.Dispose();
        World.RunRealTime(() => going.CurrentState == State.Disconnected, 20f, "the connection check");
        // The room code is kept, the phone that stayed is still active, and the leaver is reported
        // first among the inactive users.
        Assert.Equal(room, Sockets.RoomCode);
        Assert.Equal(State.Active, staying.CurrentState);
        Assert.Equal(going.ID, (string)Ask(stays, "user.requestUserState", "game.userState")["inactiveUsers"][0]["id"]);
        Users.ClearAllUsers();
    }
}

/*
 * Drives the pause menu popup in a scene with no controller, checking when it opens and closes,
 * which buttons can be pressed for a given game state and player count, and what Back to Lobby,
 * Credits and Quit lead to. The constructor boots the engine, loads SubTheTitle when another scene
 * is active and clears the users. Dispose closes popups and resets the in-game flag, the round,
 * users and music. xUnit builds a new instance for every test, so each test starts from that reset
 * state of the shared singletons.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The menu opens from the lobby's and the games' Update on Pause; here it is opened as they do,
// in a scene with no controller (SubTheTitle has none in the first commit).
public class MenuTests : IDisposable
{
    readonly MenuPopupController _Menu;

    public MenuTests()
    {
        World.Boot();
        if (SceneManager.GetActiveScene().name != "SubTheTitle") World.LoadScene("SubTheTitle");
        _Menu = MenuPopupController.Instance;
        UserManager.Instance.ClearAllUsers();
    }

    public void Dispose()
    {
        Host.CloseAllPopups();
        GameManager.Instance.IsInGame = false;
        Party.Round = 0;
        UserManager.Instance.ClearAllUsers();
        UserManager.Instance.ClearPrunedUsers();
        AudioManager.Instance.StopMusic();
    }

    /// <summary>
    /// Reads the named Button member of the menu, such as _PCBackToLobby, and reports whether it
    /// can be pressed.
    /// </summary>
    bool Interactable(string button) => Kit.Get<Button>(_Menu, button).interactable;

    void Open()
    {
        _Menu.OpenPopup();
        // 0.4 s lets the popup's opening finish, so the menu has focus before any input.
        EngineHost.RunFor(0.4f);
        Assert.True(_Menu.IsOpen && _Menu.GetComponent<Popup>().HasFocus);
    }

    [Fact]
    public void PauseOpensTheMenuInAGame()
    {
        // One player in Debug mode, disposed at the end of the test.
        using var party = new Party(1, GameManager.GameMode.Debug);
        World.LoadScene("BlankoMatic");
        World.Player.Press("Pause");
        World.RunUntil(() => _Menu.IsOpen, 1f, "the menu to open on Pause");
    }

    [Fact]
    public void TheMenuClosesOnCancelAndPause()
    {
        foreach (var action in new[] { "UICancel", "Pause" })
        {
            Open();
            World.Player.Press(action);
            World.RunUntil(() => !_Menu.IsOpen, 1f, "the menu to close on " + action);
            Assert.False(PopupManager.Instance.IsPopupOpen);
        }
    }

    [Fact]
    public void BackToLobbyOnlyInAGameAndKickingOnlyAboveTheMinimum()
    {
        Open();
        // Outside a game, both Back to Lobby buttons are off while both kick buttons are on.
        Assert.False(Interactable("_PCBackToLobby") || Interactable("_ConsoleBackToLobby"));
        Assert.True(Interactable("_KickUsers") && Interactable("_KickUsersConsole"));
        // Pressing Back to Lobby while it is off leaves the menu open.
        _Menu.OnBackToLobbyPressed();
        EngineHost.RunFor(0.4f);
        Assert.True(_Menu.IsOpen);
        _Menu.OnClosePressed();
        World.RunUntil(() => !_Menu.IsOpen, 1f, "the menu to close");

        GameManager.Instance.IsInGame = true;
        var users = UserManager.Instance.Users;
        // Adds one user more than the minimum and marks the first one disconnected, so exactly one
        // user can be kicked.
        for (int i = 0; i <= UserManager.Instance.MinimumUsers; i++) users.Add(new UserManager.User("u" + i, "User " + i));
        users[0].CurrentState = UserManager.User.State.Disconnected;
        Open();
        Assert.True(Interactable("_PCBackToLobby") && Interactable("_KickUsers") && Interactable("_KickUsersConsole"));
        // The kick removes the disconnected user, leaving exactly the minimum, and closes the
        // menu; at the minimum, both kick buttons are then off.
        _Menu.OnKickUsersPressed();
        Assert.Equal(UserManager.Instance.MinimumUsers, users.Count);
        World.RunUntil(() => !_Menu.IsOpen, 1f, "the menu to close");
        Open();
        Assert.False(Interactable("_KickUsers") || Interactable("_KickUsersConsole"));

        _Menu.OnBackToLobbyPressed();
        // Up to 60 s for the lobby to load; returning there ends the game and empties the users.
        World.RunUntil(() => SceneManager.GetActiveScene().name == "Lobby" && !_Menu.IsOpen, 60f, "the lobby");
        Assert.False(GameManager.Instance.IsInGame);
        Assert.Empty(users);
    }

    [Fact]
    public void CreditsLoadAtOnceBeforeTheFirstRoundElseAfterTheWarning()
    {
        var warning = Kit.Get<CreditsWarningController>(_Menu, "_CreditsWarningController");
        // From round 1, Credits first opens a focused warning popup and the scene stays put until
        // Yes is pressed.
        Party.Round = 1;
        Open();
        AudioManager.Instance.PlayMusic("Title");
        _Menu.OnCreditsPressed();
        EngineHost.RunFor(0.4f);
        Assert.True(Kit.Get<Popup>(warning, "_Popup").HasFocus);
        Assert.Equal("SubTheTitle", SceneManager.GetActiveScene().name);
        // Yes stops the music at once, then loads Credits with the menu and all popups closed.
        warning.HandleYesClick();
        Assert.False(AudioManager.Instance.IsMusicPlaying);
        World.RunUntil(() => SceneManager.GetActiveScene().name == "Credits" && !_Menu.IsOpen, 30f, "the credits");
        Assert.False(PopupManager.Instance.IsPopupOpen);

        World.LoadScene("SubTheTitle");
        // At round 0 no warning is shown, and Credits loads directly.
        Party.Round = 0;
        Open();
        _Menu.OnCreditsPressed();
        Assert.False(PopupManager.Instance.IsPopupOpen);
        World.RunUntil(() => SceneManager.GetActiveScene().name == "Credits", 30f, "the credits");
    }

    [Fact]
    public void QuitDestroysTheRoomAndQuits()
    {
        World.EnsureRoom();
        Open();
        // Quit drops the room code and the connection at once, while the engine quit only takes
        // effect on the next frame.
        _Menu.OnQuitPressed();
        Assert.Null(WebSocketsManager.Instance.RoomCode);
        Assert.False(WebSocketsManager.Instance.IsConnected || EngineHost.HasQuit);
        EngineHost.RunFrame(0.05f);
        Assert.True(EngineHost.HasQuit);
        // Undoing the quit lets later tests keep using the engine.
        EngineHost.UndoQuit();
        // The engine's quit ends the run; here the run goes on, so each singleton's quit flag is put back.
        foreach (var type in typeof(GameManager).Assembly.GetTypes())
            if (type.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(Singleton<>))
                b.GetField("_ApplicationIsQuitting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        // Waits for the manager's private open flag to clear once the socket has closed.
        World.RunRealTime(() => !Kit.Get<bool>(WebSocketsManager.Instance, "_IsOpen"), 5f, "the socket to close");
    }
}

// The lobby (jobs 5 and 6): title, room code, controller hints, intro, menu, party mode, badges.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Looked up again on each call because loading the Lobby scene replaces the controller object,
    /// so a reference kept from an earlier load would be stale.
    /// </summary>
    static LobbyController Find() => (LobbyController)Object.FindObjectOfType(typeof(LobbyController));
    static GameObject Selected => UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
    /// <summary>
    /// Voice-over checks compare the clip on the audio manager's voice-over source by reference
    /// with the clips the lobby holds.
    /// </summary>
    static AudioClip VoiceOver() => AudioManager.Instance.VOAudioSource.clip;

    // Loads the lobby (the game connected), leaves the title from a controller, waits for the menu.
    internal static LobbyController Lobby(Rewired.Controller from = null)
    {
        // The action named "None" is pressed from the given controller (null for the default
        // input) before the scene loads, so the lobby sees that controller's input from its start;
        // the hints test depends on this.
        World.Player.Press("None", from);
        World.LoadScene("Lobby");
        // Four seconds of engine time let the title screen settle before Submit; the first test
        // checks that the keyboard hints are up by then.
        EngineHost.RunFor(4f);
        World.Player.Press("UISubmit", from);
        World.RunUntil(() => Find().MenuContainer.activeSelf, 20f, "the lobby menu");
        return Find();
    }

    [Fact]
    public void SubmitLeavesTheTitleConnectsShowsTheRoomCodeThenTheIntroAndTheMenu()
    {
        World.LoadScene("Lobby");
        World.LoadScene("SubTheTitle");
        // Destroying the room makes the next lobby connect and ask for a new room code, so the
        // generating text and then the code can be checked.
        WebSocketsManager.Instance.DestroyRoom();
        World.Player.Press("None");
        World.LoadScene("Lobby");
        var lobby = Find();
        // The lobby singleton unloaded before is found again in the new lobby.
        Assert.Same(lobby, LobbyController.Instance);
        EngineHost.RunFor(4f);
        Assert.True(lobby.KeyboardGroup.activeSelf && lobby.KeyboardEnterButton.activeSelf);
        World.Player.Press("UISubmit");
        // A tenth of a second after Submit, the enter hint is gone and the generating text stays
        // up until a room code arrives.
        EngineHost.RunFor(0.1f);
        Assert.False(lobby.KeyboardEnterButton.activeSelf);
        Assert.True(lobby.GeneratingRoomCodeText.activeSelf);
        // Waited in real time because the room code comes from the socket server, not from engine
        // steps; the intro camera starting marks the code's arrival.
        World.RunRealTime(() => lobby.CameraAnim.isPlaying, 20f, "the intro");
        Assert.False(lobby.GeneratingRoomCodeText.activeSelf);
        // The room code must appear in bold inside the room code text.
        Assert.Matches("WWW.PARTYPLAY.EXAMPLE.*<b>" + WebSocketsManager.Instance.RoomCode + "</b>", lobby.RoomCodeText.text);
        // Pause pressed during the intro is ignored: 2.8 s later neither the menu container nor
        // the menu popup is open, and by 3.1 s only the menu container has appeared.
        World.Player.Press("Pause");
        EngineHost.RunFor(2.8f);
        Assert.False(lobby.MenuContainer.activeSelf || MenuPopupController.Instance.IsOpen);
        EngineHost.RunFor(0.3f);
        Assert.True(lobby.MenuContainer.activeSelf && lobby.KeyboardMenuButton.activeSelf);
        // When the menu appears, the party mode button holds the selection.
        Assert.Same(lobby.PartyModeButton, Selected);
        World.Player.Press("Pause");
        EngineHost.RunFor(0.5f);
        Assert.True(MenuPopupController.Instance.IsOpen);
        // Closed so that no popup stays open for later tests.
        MenuPopupController.Instance.OnClosePressed();
        World.RunUntil(() => !MenuPopupController.Instance.IsOpen, 1f, "the menu to close");
    }

    /// <summary>
    /// The generic joystick name falls back to the same hints as the first case.
    /// </summary>
    [Theory]
    [InlineData("XInput Gamepad", "Xbox360")]
    [InlineData("Wireless Controller (PS4)", "PS4")]
    [InlineData("Generic USB Joystick", "Xbox360")]
    public void AJoystickShowsTheHintsItsNameCallsFor(string name, string hints)
    {
        World.EnsureRoom();
        var lobby = Lobby(new Rewired.Joystick(name));
        var groups = new[] { "Keyboard", "Xbox360", "PS4" };
        // Reads the public GameObject field named by the hint string through reflection, so
        // "Keyboard" + "Group" reads KeyboardGroup.
        bool Shown(string hint) => ((GameObject)typeof(LobbyController).GetField(hint).GetValue(lobby)).activeSelf;
        // Compared in order: only the group named by the case is active, and the other two are
        // not.
        Assert.Equal(groups.Select(g => g == hints), groups.Select(g => Shown(g + "Group")));
        Assert.True(Shown(hints + "MenuButton"));
    }

    [Fact]
    public void PartyModeTipsVoiceOversNagQuitAndPlayWithEnoughPlayers()
    {
        string room = World.EnsureRoom();
        // Clearing users first makes Play start off.
        UserManager.Instance.ClearAllUsers();
        var lobby = Lobby();
        var gm = GameManager.Instance;
        lobby.HandlePartyModeClick();
        Assert.Equal(GameManager.GameMode.Party, gm.CurrentMode);
        Assert.True(lobby.UsersContainer.activeSelf && lobby.QuitButton.interactable && !lobby.PlayButton.interactable);
        Assert.Same(lobby.LobbyAudioClips[0], VoiceOver());
        var tips = new HashSet<string>();
        // Gathers each tip shown while waiting up to 31 s for the first impatient voice-over;
        // three different tips must have appeared by then.
        World.RunUntil(() => { tips.Add(lobby.TipText.text); return VoiceOver() == lobby.ImpatientVO[0]; }, 31f, "the nag");
        Assert.Equal(3, tips.Count);

        // Quit returns to no mode, hides the users and gives the selection back to the party mode
        // button.
        lobby.HandleQuitClick();
        Assert.Equal(GameManager.GameMode.None, gm.CurrentMode);
        Assert.False(lobby.UsersContainer.activeSelf || lobby.QuitButton.interactable);
        Assert.Same(lobby.PartyModeButton, Selected);

        lobby.HandlePartyModeClick();
        var phones = new[] { new Phone(), new Phone(), new Phone() };
        // Play stays off with zero, one and two joined players, and turns on at the third.
        for (int i = 0; i < 3; i++)
        {
            Assert.False(lobby.PlayButton.interactable);
            phones[i].Join(room, "P" + i);
        }
        Assert.True(lobby.PlayButton.interactable);
        // A player joining in the main menu leaves Play off there.
        lobby.HandleQuitClick();
        // Disposed when the test ends, through using.
        using var fourth = new Phone();
        fourth.Join(room, "P3");
        Assert.False(lobby.PlayButton.interactable);
        lobby.HandlePartyModeClick();
        // With the first-session flag set, Play starts with the first intro clip.
        gm.IsFirstSession = true;
        lobby.HandlePlayClick();
        EngineHost.RunFor(0.1f);
        Assert.Same(lobby.UseYourWordsIntroClips[0], VoiceOver());
        Assert.Equal("THE GAME IS STARTING!", (string)phones[0].WaitFor("game.updateWaitMessage")["message"]);
        // The first game is SubTheTitle, and it counts as round 1.
        World.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "SubTheTitle", 20f, "the first game");
        Assert.Equal(1, gm.CurrentRound);
        // GameManager and UserManager are singletons that outlive the test, so their fields are
        // reset here.
        foreach (var phone in phones) phone.Dispose();
        gm.CurrentMode = GameManager.GameMode.None;
        gm.IsInGame = false;
        gm.IsFirstSession = true;
        UserManager.Instance.ClearAllUsers();
    }

    [Fact]
    public void PlayersJoinLeaveRejoinAndArePrunedAndTheBadgesFollow()
    {
        string room = World.EnsureRoom();
        var users = UserManager.Instance;
        users.ClearAllUsers();
        var lobby = Lobby();
        lobby.HandlePartyModeClick();
        // Badges are read in child order under UserContent, which is also the join order.
        UserScore[] Badges() => lobby.UserContent.GetComponentsInChildren<UserScore>();
        void Leave(Phone phone, UserManager.User user)
        {
            // After the phone closes, the wait runs in real time until the server reports the
            // leave, then one short engine step lets the lobby redraw.
            phone.Dispose();
            World.RunRealTime(() => user.CurrentState == UserManager.User.State.Disconnected, 10f, "a leave");
            EngineHost.RunFor(0.1f);
        }
        var (ana, ben, cy) = (new Phone(), new Phone(), new Phone());
        var anaUser = users.FindUser(ana.Join(room, "Ana"));
        var benUser = users.FindUser(ben.Join(room, "Ben"));
        var cyUser = users.FindUser(cy.Join(room, "Cy"));
        Assert.Equal(new[] { "Ana", "Ben", "Cy" }, Badges().Select(b => b.NameText.text));
        Assert.False(lobby.NoUsersText.gameObject.activeSelf);

        Leave(cy, cyUser);
        // Cy's badge stays in third place while Cy is gone, with the disconnected sprite and no
        // score.
        var badge = Badges()[2];
        Assert.Same(badge.DisconnectedSprite, badge.TicketBG.sprite);
        Assert.False(badge.ScoreText.gameObject.activeSelf);
        cy = new Phone();
        // Rejoining with the old user ID turns the same badge back to connected and adds no new
        // badge.
        RoomsTests.Rejoin(cy, cyUser.ID);
        EngineHost.RunFor(0.1f);
        Assert.Same(badge.ConnectedSprite, badge.TicketBG.sprite);
        Assert.Equal(3, Badges().Length);

        Leave(cy, cyUser);
        // A disconnected player still counts towards Play until pruned; after pruning, two players
        // remain and Play turns off.
        Assert.True(lobby.PlayButton.interactable);
        users.PruneInactiveUsers();
        EngineHost.RunFor(0.1f);
        Assert.Equal(new[] { "Ana", "Ben" }, Badges().Select(b => b.NameText.text));
        Assert.False(lobby.PlayButton.interactable);
        Leave(ben, benUser);
        Leave(ana, anaUser);
        // Once every player has left and been pruned, no badge remains and the no-users text
        // shows.
        users.PruneInactiveUsers();
        EngineHost.RunFor(0.1f);
        Assert.Empty(Badges());
        Assert.True(lobby.NoUsersText.gameObject.activeSelf);
        users.ClearAllUsers();
    }
}

// Job 11: the round rules of GameController: timers and their warnings, time-outs, house answers,
// players coming, going and coming back mid-game, the inactive players popup; and Survey Says' end.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using State = GameController.State;

/// <summary>
/// Each test plays one rule through the scene's own GameController, driving time with World and
/// EngineHost and the players with Party's phones.
/// </summary>
public class GameRulesTests
{
    /// <summary>Runs until the input ends; returns the time the timer showed when it first shook.</summary>
    static int? RunInputOut(GameTimer timer)
    {
        int? shookAt = null;
        var face = timer.transform.GetChild(0);
        World.RunUntil(() =>
        {
            // A shake shows as a z rotation of the timer's first child. Only the first rotated
            // frame is read, so the value is the warning time and not some later second. The
            // result stays null if the timer never shakes.
            if (shookAt == null && face.localEulerAngles.z != 0f) shookAt = Party.Shown(timer);
            // Stops once the round leaves WaitForInput, so the return value covers the whole
            // time-out. The wait is capped at 100 seconds.
            return Party.State != State.WaitForInput;
        }, 100f, "the input time-out");
        return shookAt;
    }

    [Fact]
    public void BlankoMaticTimesTheInputFromTheFirstAnswerWarnsAt30SecondsAndPuntsWhoeverRunsOut()
    {
        using var party = new Party(2, GameManager.GameMode.Party, round: 3);
        GameManager.Instance.HouseAnswers = false;
        World.LoadScene("BlankoMatic");
        var game = Party.Game<BlankoMaticController>();
        Party.RunUntil(State.WaitForInput);
        party.WaitAll("game.requestInput");
        // After 20 seconds with nobody answering the timer is still hidden: Blanko-Matic starts
        // timing at the first answer, not at the request.
        EngineHost.RunFor(20f);
        Assert.False(game.Timer.gameObject.activeSelf);

        // Input and punts from an ID the room doesn't know are dropped.
        var stranger = new Dictionary<string, object> { ["room"] = party.Room, ["userID"] = "999", ["answer"] = "Nadie" };
        party.Phones[0].Emit("user.sendInput", stranger);
        party.Phones[0].Emit("user.sendPunt", stranger);
        party.Input(0, "Una tortuga");
        World.RunRealTime(() => game.Timer.gameObject.activeSelf, 10f, "the timer");
        // The timer began at the first answer and shook with 30 shown.
        Assert.Equal(30, RunInputOut(game.Timer));
        // Sorted by enum value, so the order in which answer and punt arrived does not matter.
        Assert.Equal(new[] { GameController.AnswerType.Player, GameController.AnswerType.Punt },
            game.UserInput[0].Select(a => a.Type).OrderBy(t => t));
        Assert.Equal(party.IDs[1], game.UserInput[0].Single(a => a.Type == GameController.AnswerType.Punt).User.ID);
        // The punted player's phone is sent to the waiting page.
        party.Phones[1].WaitFor("game.goToWaiting");
        party.AssertNoErrors();
    }

    [Fact]
    public void SurveySaysSkipsItsTutorialWarnsAt15SecondsInTheFinalRoundAndEndGameGoesToANewRoom()
    {
        using var party = new Party(2, GameManager.GameMode.Party, round: 7);
        World.LoadScene("SurveySays");
        var game = Party.Game<SurveySaysController>();
        World.RunUntil(() => game.TutorialText[1].gameObject.activeSelf, 20f, "the second tutorial card");
        // Submit on the second tutorial card skips the rest. The prompt must follow within one
        // second, with every card hidden.
        World.Player.Press("UISubmit");
        Party.RunUntil(State.RevealPrompt, 1f);
        Assert.All(game.TutorialText, card => Assert.False(card.gameObject.activeSelf));

        // Nobody answers or votes: the timer runs from the start and every player is punted.
        Party.RunUntil(State.WaitForInput);
        // One frame is enough for the timer to show. Survey Says does not wait for a first answer.
        EngineHost.RunFrame(0.05f);
        Assert.True(game.Timer.gameObject.activeSelf);
        // Round 7 is the final round, and there the warning comes at 15 instead of 30.
        Assert.Equal(15, RunInputOut(game.Timer));
        // House answers are left at their default here, so the house answer appears beside one
        // punt per silent player.
        Assert.Equal(new[] { GameController.AnswerType.House, GameController.AnswerType.Punt, GameController.AnswerType.Punt },
            game.UserInput[0].Select(a => a.Type).OrderBy(t => t));
        // The cap leaves room for the remaining rounds and the score screens.
        World.RunUntil(() => game.EndGameButton.gameObject.activeSelf, 900f, "the final score");
        Assert.All(party.Phones, p => p.WaitFor("game.goToWaiting"));

        // The code is kept to prove that End Game makes a new room rather than reusing this one.
        string room = party.Room;
        game.HandleEndGameClicked();
        World.RunRealTime(() => SceneManager.GetActiveScene().name == "Lobby" && WebSocketsManager.Instance.CurrentRoomState == WebSocketsManager.RoomState.Ready, 20f, "the lobby");
        Assert.NotEqual(room, WebSocketsManager.Instance.RoomCode);
        Assert.Empty(UserManager.Instance.Users);
        Assert.False(GameManager.Instance.IsInGame);
        party.AssertNoErrors();
    }

    [Fact]
    public void PlayersGoneTwoRoundsArePrunedBeforeInputAndPlayersJoiningOrComingBackGetTheCurrentPage()
    {
        using var party = new Party(3, GameManager.GameMode.Party, round: 7);
        party.Phones[2].Dispose();
        World.RunRealTime(() => party.User(2).CurrentState == UserManager.User.State.Disconnected, 10f, "P3 leaving");
        // Two rounds gone is the count at which the inactive players popup opens before input.
        party.User(2).RoundsDisconnected = 2;
        World.LoadScene("SurveySays");
        var game = Party.Game<SurveySaysController>();
        World.RunUntil(() => InactiveUsersController.Instance.IsOpen, 60f, "the inactive players popup");
        // While the popup is open the round is held in InputCheck. Five more seconds do not move
        // it on.
        EngineHost.RunFor(5f);
        Assert.Equal(State.InputCheck, Party.State);
        InactiveUsersController.Instance.HandlePruneUsers();
        Party.RunUntil(State.WaitForInput, 5f);
        Assert.Equal(2, UserManager.Instance.Users.Count);
        // One ticket per remaining player; the pruned player's ticket is gone as well.
        Assert.Equal(2, game.UserContent.childCount);

        party.Phones[0].WaitFor("game.requestInput");
        party.Input(0, "Un globo");
        var late = new Phone();
        party.Phones.Add(late);
        late.Emit("user.joinRoom", new Dictionary<string, object> { ["room"] = party.Room, ["name"] = "P4" });
        // A player joining mid-round is sent straight to the current input page.
        late.WaitFor("game.requestInput");
        // The new ID is appended, so index 3 addresses the late phone in Input below.
        party.IDs.Add(UserManager.Instance.Users.Last().ID);

        party.Phones[1].Dispose();
        World.RunRealTime(() => party.User(1).CurrentState == UserManager.User.State.Disconnected, 10f, "P2 leaving");
        // The ticket is captured before the rejoin to show that the same ticket comes back instead
        // of a new one.
        var ticket = game.UserContent.GetComponentsInChildren<UserScore>().Single(t => t.User == party.User(1));
        EngineHost.RunFrame(0.05f);
        // A disconnected player's ticket hides its score.
        Assert.False(ticket.ScoreText.gameObject.activeSelf);
        party.Phones[1] = new Phone();
        // Rejoining by inactiveID takes back the old seat and sends the phone to the current page.
        party.Phones[1].Emit("user.joinRoom", new Dictionary<string, object> { ["room"] = party.Room, ["inactiveID"] = party.IDs[1] });
        party.Phones[1].WaitFor("game.requestInput");
        EngineHost.RunFrame(0.05f);
        Assert.True(ticket.ScoreText.gameObject.activeSelf);
        // Three tickets: the rejoin reused the old one and only the late joiner added a ticket.
        Assert.Equal(3, game.UserContent.childCount);

        // With everyone's answer in, the next round's input check asks nothing more.
        party.Input(1, "Un perro");
        // Index 3 is the late joiner. Player 0 already answered above.
        party.Input(3, "Un gato");
        World.RunRealTime(() => Party.State != State.WaitForInput, 10f, "the answers");
        Party.RunUntil(State.WaitForInput, 30f);
        party.AssertNoErrors();
    }
}

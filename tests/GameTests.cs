// Jobs 8, 9 and 10: each game played whole from its scene, with phones answering, punting and voting.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using State = GameController.State;

public class GameTests
{
    [Fact]
    public void BlankoMaticPlaysFromThePromptThroughVotesAndScoresToTheNextGame()
    {
        // Round 3 plays Blanko-Matic, and the game after it is round 4's Sub The Title.
        using var party = new Party(4, GameManager.GameMode.Party, round: 3);
        World.LoadScene("BlankoMatic");
        var game = Party.Game<BlankoMaticController>();
        Party.RunUntil(State.WaitForInput);
        Assert.Contains(ContentManager.Instance.AllContent.OfType<ContentManager.BlankoMaticContent>(), c => c.Message == game.PromptText.text);
        foreach (var request in party.WaitAll("game.requestInput"))
        {
            Assert.Equal("¡Rellena el espacio en blanco!", (string)request["taskText"]);
            Assert.False((bool)request["disablePunt"]);
        }

        // Players 1 and 3 give the same answer. The emoji-only answer and the repeat are what the
        // achievements below are checked against.
        party.Input(0, "💀💀💀💀💀💀");
        party.Input(1, @"AC\DC");
        party.Punt(2);
        party.Input(3, @"AC\DC");
        World.RunRealTime(() => Party.State != State.WaitForInput, 10f, "the answers");
        var shown = new List<string>();
        // The revealed text is sampled every frame until voting, so each answer's reveal is caught
        // however briefly it shows.
        World.RunUntil(() => { shown.Add(game.InputText.text); return Party.State == State.WaitForVoting; }, 120f, "voting");

        // Every answer is revealed (the secret code with its achievements), the house answer too.
        var answers = game.UserInput[0];
        // Distinct because two players share one answer. Sorted by enum value, so arrival order
        // does not matter.
        Assert.Equal(new[] { GameController.AnswerType.Player, GameController.AnswerType.House, GameController.AnswerType.Punt },
            answers.Select(a => a.Type).Distinct().OrderBy(t => t));
        // Assert.Subset takes the superset first: every answer value must have been on screen.
        Assert.Subset(shown.ToHashSet(), answers.Select(a => a.Value).ToHashSet());
        Assert.All(new[] { "UYW_CODE_MONKEY", "UYW_EGG_HUNTER", "UYW_SYNCHRONICITY", "UYW_EMOJI" }, a => Assert.True(Party.Achieved(a), a));
        Assert.False(Party.Achieved("UYW_SUPER_SYNCHRO"));
        foreach (var request in party.WaitAll("game.requestVote"))
            Assert.Equal(answers.Select(a => (a.User.ID, a.Value)), request["options"].AsArray().Select(o => ((string)o["userID"], Party.Decode(o))));

        party.Vote(0, party.IDs[1]);
        party.Vote(1, party.IDs[2]);
        party.Vote(2, party.IDs[1]);
        // Worked numbers: P1 gets two votes, 2000, and loses 250 for picking P2's punt, which
        // gives 1750. P2's punt is picked once, 500. P3 picked the house, -250. P0 got no votes,
        // 0.
        party.Vote(3, "HOUSE");
        World.RunRealTime(() => Party.State != State.WaitForVoting, 10f, "the votes");
        var results = new List<string>();
        World.RunUntil(() =>
        {
            // A controller whose scene has unloaded compares equal to null in Unity. From then on
            // the loop only waits for the next scene.
            if (!game) return SceneManager.GetActiveScene().name == "SubTheTitle";
            // Each result is recorded once, when the text changes, however many frames it stays.
            if (Party.State == State.RevealResults && results.LastOrDefault() != game.InputText.text) results.Add(game.InputText.text);
            return false;
        }, 120f, "the next game");

        // Picked: +1000; picks the house: -250; punt picked: +500 (its voter -250). Results by votes, ascending.
        Assert.Equal(new[] { 0, 1750, 500, -250 }, Enumerable.Range(0, 4).Select(i => party.User(i).Score));
        // Three results: P1's answer, P2's punt and the house. P3's matching answer got no votes
        // of its own.
        Assert.Equal(3, results.Count);
        Assert.Equal(@"AC\DC", results.Last());
        // The round count moved on to 4.
        Assert.Equal(4, Party.Round);
        party.AssertNoErrors();
    }

    [Fact]
    public void BookItPlaysItsBookFromTheDebugMenusContentBackToTheMenu()
    {
        using var party = new Party(3, GameManager.GameMode.Debug);
        var content = (ContentManager.BookItContent)ContentManager.Instance.AllContent.Find(c => c.ID == "BI02");
        // Debug mode plays the overridden content, BI02, instead of a random book.
        GameManager.Instance.ContentOverride = content;
        World.LoadScene("BookIt");
        var game = Party.Game<BookItController>();
        Party.RunUntil(State.WaitForInput);
        var title = game.BookContainer.GetComponentInChildren<TMPro.TextMeshProUGUI>();
        Assert.Equal("Book Title Here", title.text);
        party.WaitAll("game.requestInput");

        party.Input(0, "El gato que no sabía nadar");
        party.Input(1, "Memorias de un tenedor");
        party.Punt(2);
        World.RunRealTime(() => Party.State != State.WaitForInput, 10f, "the answers");
        var shown = new HashSet<string>();
        World.RunUntil(() => { shown.Add(title.text); return Party.State == State.WaitForVoting; }, 120f, "voting");
        var answers = game.UserInput[0];
        Assert.Subset(shown, answers.Select(a => a.Value).ToHashSet());
        var house = answers.Single(a => a.Type == GameController.AnswerType.House).Value;
        // The house answer comes from the list that matches FamilyMode.
        Assert.Contains(house, GameManager.Instance.FamilyMode ? content.FamilyModeHouseAnswers : content.HouseAnswers);

        party.WaitAll("game.requestVote");
        party.Vote(0, party.IDs[1]);
        party.Vote(1, party.IDs[2]);
        party.Vote(2, party.IDs[0]);
        World.RunRealTime(() => Party.State != State.WaitForVoting, 10f, "the votes");
        // A Debug game returns to the Debug scene, not to the next game.
        World.RunUntil(() => SceneManager.GetActiveScene().name == "Debug" && !LoadingScreen.Instance.IsShowing, 120f, "the debug menu");
        // P0 is picked once, 1000. P1 is picked once and picked P2's punt, 1000 - 250 = 750. P2's
        // punt is picked once, 500.
        Assert.Equal(new[] { 1000, 750, 500 }, Enumerable.Range(0, 3).Select(i => party.User(i).Score));
        party.AssertNoErrors();
    }

    [Fact]
    public void SurveySaysPlaysThreeRoundsToTheFinalScoreAwardsAndContinue()
    {
        using var party = new Party(6, GameManager.GameMode.Party, round: 7);
        var spectator = new Phone();
        // The spectator is appended after the six players, which is why player loops below take
        // the first six phones.
        party.Phones.Add(spectator);
        spectator.Emit("user.loginRoom", new Dictionary<string, object> { ["room"] = party.Room, ["isSpectator"] = true });
        spectator.WaitFor("game.spectatorJoinSuccess");
        World.LoadScene("SurveySays");
        var game = Party.Game<SurveySaysController>();

        // Who each player votes for in each round (-1: the house answer); player 3 punts the last round.
        int[][] votes = { new[] { -1, 0, 0, 0, 0, 0 }, new[] { 1, 0, 1, 1, 1, 1 }, new[] { 2, 2, 1, 2, 2, 2 } };
        // Survey Says asks all three prompts first and only then runs three voting rounds, one per
        // prompt.
        for (int round = 0; round < 3; round++)
        {
            Party.RunUntil(State.WaitForInput);
            Assert.Contains(ContentManager.Instance.AllContent.OfType<ContentManager.SurveySaysContent>(), c => c.Prompts[round] == game.PromptText.text);
            foreach (var request in party.Phones.Take(6).Select(p => p.WaitFor("game.requestInput")))
                Assert.False((bool)request["disablePunt"]);
            for (int i = 0; i < 6; i++)
                if (round == 2 && i == 2) party.Punt(i); else party.Input(i, "Respuesta " + round + "-" + i);
            World.RunRealTime(() => Party.State != State.WaitForInput, 10f, "the answers");
        }
        for (int round = 0; round < 3; round++)
        {
            Party.RunUntil(State.WaitForVoting, 200f);
            party.Phones.Take(6).ToList().ForEach(p => p.WaitFor("game.requestVote"));
            spectator.WaitFor("game.requestReaction");
            for (int i = 0; i < 6; i++) party.Vote(i, votes[round][i] < 0 ? "HOUSE" : party.IDs[votes[round][i]]);
            if (round == 0)
                foreach (var (user, reaction) in new[] { (0, "Lol"), (0, "Lol"), (3, "Eww"), (4, "Lol"), (1, "Nope") })
                    spectator.Emit("user.sendReaction", new Dictionary<string, object> { ["room"] = party.Room, ["answer"] = party.IDs[user], ["reaction"] = reaction });
            World.RunRealTime(() => Party.State != State.WaitForVoting, 10f, "the votes");
        }
        World.RunUntil(() => game.ContinueButton.gameObject.activeSelf, 600f, "the final score");

        // Picked: +2000 a vote; picks the house or a punt: -500; punt picked: +1000 a vote.
        Assert.Equal(new[] { 11000, 11500, 5000, -500, -500, -500 }, Enumerable.Range(0, 6).Select(i => party.User(i).Score));
        Assert.Equal(2, party.User(0).Reactions[UserManager.User.Reaction.Lol]);
        Assert.Empty(party.User(1).Reactions);
        // Names are ordered by score, highest first: P2 11500, P1 11000, P3 5000.
        Assert.Equal(new[] { "P2", "P1", "P3" }, game.FinalScoreNames.Take(3).Select(n => n.text));
        Assert.True(game.LulzElement.gameObject.activeSelf && game.DirtyBirdElement.gameObject.activeSelf);
        Assert.False(game.FreeSpeechElement.gameObject.activeSelf || game.AwardsBG.activeSelf);
        var icon = Kit.Get<UnityEngine.UI.Image>(game.LulzElement, "_IconImage");
        // The Lulz icon sits at x -488 on the second row, the row of P1, who holds the two Lol
        // reactions.
        Assert.Equal(new Vector2(-488f, game.FinalScoreNames[1].rectTransform.anchoredPosition.y), icon.rectTransform.anchoredPosition);
        Assert.All(new[] { "UYW_SWEEP", "UYW_WITS", "UYW_GROSS", "UYW_PARTY_ON", "UYW_BETTER_LUCK" }, a => Assert.True(Party.Achieved(a), a));
        Assert.False(Party.Achieved("UYW_OFFENSE") || Party.Achieved("UYW_BRONZE_CLOWN"));

        game.HandleContinueClicked();
        World.RunUntil(() => SceneManager.GetActiveScene().name == "SubTheTitle" && !LoadingScreen.Instance.IsShowing, 60f, "the next cycle");
        // Continue starts a new cycle at round 1, with every score back to zero.
        Assert.Equal(1, Party.Round);
        Assert.All(UserManager.Instance.Users, u => Assert.Equal(0, u.Score));
        party.AssertNoErrors();
    }
}

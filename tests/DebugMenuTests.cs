// Job 15: the debug menu: a button per content entry that plays it, the house answer override and
// the achievement buttons.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using State = GameController.State;

public class DebugMenuTests
{
    [Fact]
    public void EachContentHasAButtonThatPlaysItAndTheOverrideBringsEveryHouseAnswerInADebugBuild()
    {
        using var party = new Party(1, GameManager.GameMode.None);
        // Both flags are set before the scene loads, so the menu's toggle starts on.
        UnityEngine.Debug.isDebugBuild = true;
        GameManager.Instance.HouseAnswerOverride = true;
        World.LoadScene("Debug");
        var menu = Party.Game<DebugController>();
        var buttons = menu.Content.GetComponentsInChildren<DebugPromptButton>();
        // There is one button per content entry, in the same order, labelled GameType[ID].
        Assert.Equal(ContentManager.Instance.AllContent.Select(c => c.GameType + "[" + c.ID + "]"), buttons.Select(b => b.PromptText.text));
        Assert.True(menu.HouseAnswerOverrideToggle.isOn);
        menu.SetHouseAnswerOverride(false);
        Assert.False(GameManager.Instance.HouseAnswerOverride);
        // The override is turned back on because the house answer check below needs it.
        menu.SetHouseAnswerOverride(true);

        menu.Handle10SessionsPlayedClick();
        menu.Handle100MiniGamesPlayedClick();
        Assert.True(Party.Achieved("UYW_PARTY_ON"));
        // Only GetStat's success flags are checked here, not the values.
        Assert.True(Steamworks.SteamUserStats.GetStat("PLAY_SESSIONS", out int _) && Steamworks.SteamUserStats.GetStat("MINI_GAMES_PLAYED", out int _));

        var button = buttons.Single(b => b.PromptText.text == "BlankoMatic[BM02]");
        button.HandleClick();
        Assert.Same(button.Content, GameManager.Instance.ContentOverride);
        Assert.Equal(GameManager.GameMode.Debug, GameManager.Instance.CurrentMode);
        World.RunUntil(() => SceneManager.GetActiveScene().name == "BlankoMatic" && !LoadingScreen.Instance.IsShowing, 60f, "Blank-o-Matic");
        var game = Party.Game<BlankoMaticController>();
        Party.RunUntil(State.WaitForInput);
        var content = (ContentManager.BlankoMaticContent)button.Content;
        Assert.Equal(content.Message, game.PromptText.text);

        // Answer only once the phone has been asked for input.
        party.Phones[0].WaitFor("game.requestInput");
        party.Input(0, "Un pato");
        World.RunRealTime(() => Party.State != State.WaitForInput, 10f, "the answer");
        var houseAnswers = GameManager.Instance.FamilyMode ? content.FamilyModeHouseAnswers : content.HouseAnswers;
        // With the override, every house answer of the chosen list appears, in any order.
        Assert.Equal(houseAnswers.OrderBy(v => v), game.UserInput[0].Where(a => a.Type == GameController.AnswerType.House).Select(a => a.Value).OrderBy(v => v));
        party.AssertNoErrors();
    }
}

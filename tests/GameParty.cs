// A party at the TV for the game tests: players' phones joined to the game's room, the mode and
// the party's round set, the Steam stand-in's stats cleared. Dispose puts the shared world back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;

sealed class Party : IDisposable
{
    public readonly string Room;
    public readonly List<Phone> Phones = new List<Phone>();
    public readonly List<string> IDs = new List<string>();
    readonly bool _HouseAnswers, _NewPlayer, _IsFirstDecoy;
    readonly int _Errors;

    public Party(int players, GameManager.GameMode mode, int round = 0)
    {
        World.Boot();
        UserManager.Instance.ClearAllUsers();
        _HouseAnswers = GameManager.Instance.HouseAnswers;
        _NewPlayer = GameManager.Instance.NewPlayer;
        _IsFirstDecoy = GameManager.Instance.IsFirstDecoy;
        _Errors = EngineHost.Errors.Count;
        Room = World.EnsureRoom();
        for (int i = 0; i < players; i++) Join("P" + (i + 1));
        GameManager.Instance.CurrentMode = mode;
        Round = round;
        Steamworks.SteamUserStats.ResetAllStats(true);
    }

    /// <summary>The party's round (GameManager.CurrentRound), as AdvanceGame would have left it.</summary>
    public static int Round
    {
        get => GameManager.Instance.CurrentRound;
        set => typeof(GameManager).GetProperty("CurrentRound").SetValue(GameManager.Instance, value);
    }

    public Phone Join(string name)
    {
        var phone = new Phone();
        IDs.Add(phone.Join(Room, name));
        Phones.Add(phone);
        return phone;
    }

    public UserManager.User User(int player) => UserManager.Instance.FindUser(IDs[player]);

    public void Send(int player, string name, string field = null, string value = null)
    {
        var data = new Dictionary<string, object> { ["room"] = Room, ["userID"] = IDs[player] };
        if (field != null) data[field] = value;
        Phones[player].Emit(name, data);
    }

    public void Input(int player, string answer) => Send(player, "user.sendInput", "answer", answer);
    public void Punt(int player) => Send(player, "user.sendPunt");
    public void Vote(int player, string answerUserID) => Send(player, "user.sendVote", "vote", answerUserID);

    public List<JsonNode> WaitAll(string eventName) => Phones.Select(p => p.WaitFor(eventName)).ToList();

    /// <summary>Runs fast frames until the game is in that state.</summary>
    public static void RunUntil(GameController.State state, float maxSeconds = 120f) =>
        World.RunUntil(() => State == state, maxSeconds, state.ToString());

    /// <summary>The time the timer's nixie digits show.</summary>
    public static int Shown(GameTimer timer) =>
        10 * Array.IndexOf(timer.Nixies, timer.Digits[1].sprite) + Array.IndexOf(timer.Nixies, timer.Digits[0].sprite);

    /// <summary>No error or exception was logged since the party began.</summary>
    public void AssertNoErrors() => Xunit.Assert.Empty(EngineHost.Errors.Skip(_Errors));

    public static T Game<T>() where T : UnityEngine.Object => (T)UnityEngine.Object.FindObjectOfType(typeof(T));

    public static GameController.State State =>
        Kit.Get<GameController.State>(Game<GameController>(), "_CurrentState");

    /// <summary>The text of a vote option: base64 of the URI-escaped answer.</summary>
    public static string Decode(JsonNode option) =>
        Uri.UnescapeDataString(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)option["text"])));

    public static bool Achieved(string name) => Steamworks.SteamUserStats.GetAchievement(name, out bool done) && done;

    public void Dispose()
    {
        if (new[] { "BlankoMatic", "BookIt", "SurveySays", "Debug" }.Contains(SceneManager.GetActiveScene().name))
            World.LoadScene("Lobby");
        UserManager.Instance.ClearAllUsers();
        UserManager.Instance.ClearSpectators();
        var gm = GameManager.Instance;
        gm.ContentOverride = null;
        gm.CurrentMode = GameManager.GameMode.None;
        gm.HouseAnswerOverride = false;
        gm.HouseAnswers = _HouseAnswers;
        gm.IsInGame = false;
        gm.NewPlayer = _NewPlayer;
        gm.IsFirstDecoy = _IsFirstDecoy;
        Round = 0;
        UnityEngine.Debug.isDebugBuild = false;
        foreach (var phone in Phones) phone.Dispose();
    }
}

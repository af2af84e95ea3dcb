/*
 * xUnit tests that drive AchievementManager events and SteamManager statistic calls, then read the
 * results back through SteamUserStats with the Stat and Achieved helpers. Tests that use the
 * game's singletons first call World.Boot and reset achievement progress. Most also reset when
 * they finish, because progress lives in shared singletons. One test scans the src folder for
 * SendEvent calls with a literal name. It checks that the shipped AchievementManifest defines
 * exactly those events, that it loads, and that its triggers and constants name SteamManager enum
 * members.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;
using Steamworks;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    /// <summary>
    /// Both helpers ignore the bool the Steamworks call returns and keep only the out value.
    /// </summary>
    static int Stat(string name) { SteamUserStats.GetStat(name, out int value); return value; }
    static bool Achieved(string name) { SteamUserStats.GetAchievement(name, out bool done); return done; }

    [Fact]
    public void AnEventReachesSteamAsTheManifestSaysAndResetClearsIt()
    {
        World.Boot();
        var achievements = AchievementManager.Instance;
        // Resetting first keeps counts from earlier tests in this process out of the asserted 1, 2
        // and 6.
        achievements.ResetAchievementProgress();

        // By the manifest, one LOL_AWARD_RECEIVED adds 1 to LOL_AWARDS and unlocks UYW_WITS, but
        // not UYW_GROSS.
        achievements.SendEvent("LOL_AWARD_RECEIVED", null);
        Assert.Equal(1, Stat("LOL_AWARDS"));
        Assert.True(Achieved("UYW_WITS"));
        Assert.False(Achieved("UYW_GROSS"));
        // An event the manifest lacks is sent with no assertion after it, so it only has to return
        // without throwing.
        achievements.SendEvent("NO_SUCH_EVENT", null);

        // The cache follows each write, so repeated increments and one after a set all count.
        SteamManager.IncrementStatistic(SteamManager.SteamStat.EWW_AWARDS);
        SteamManager.IncrementStatistic(SteamManager.SteamStat.EWW_AWARDS);
        Assert.Equal(2, Stat("EWW_AWARDS"));
        // SetStatistic overwrites the 2 with 5, and the string overload then adds 1, so the read
        // gives 6 rather than 3.
        SteamManager.SetStatistic(SteamManager.SteamStat.EWW_AWARDS, 5);
        SteamManager.IncrementStatistic("EWW_AWARDS", 1);
        Assert.Equal(6, Stat("EWW_AWARDS"));

        // Reset zeroes both statistics and clears the achievement, whether the event or the direct
        // SteamManager calls set them.
        achievements.ResetAchievementProgress();
        Assert.Equal(0, Stat("LOL_AWARDS"));
        Assert.Equal(0, Stat("EWW_AWARDS"));
        Assert.False(Achieved("UYW_WITS"));
    }

    [Fact]
    public void EveryEventTheCodeSendsLoadsFromTheShippedManifest()
    {
        World.Boot();
        // The regex takes the literal first argument of each Instance.SendEvent call. It also
        // matches the AchievementManager>.Instance form, and names built at run time are not
        // collected. GetFiles without a search option reads only files directly in src, not in
        // subfolders.
        var sent = Directory.GetFiles(Path.Combine(World.RepoRoot, "src"), "*.cs")
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"AchievementManager>?\.Instance\.SendEvent\(""(\w+)""").Select(m => m.Groups[1].Value))
            .Distinct().OrderBy(n => n).ToList();
        var manifest = JsonMapper.ToObject(Resources.Load<TextAsset>("AchievementManifest").text)["events"];
        var loaded = Enumerable.Range(0, manifest.Count).Select(i => new AchievementManager.Event()).ToList();
        // Every entry must load; an entry without a name makes LoadFromJSON return false, as the
        // next test shows.
        Assert.All(Enumerable.Range(0, manifest.Count), i => Assert.True(loaded[i].LoadFromJSON(manifest[i])));
        // The lists must match both ways, so the manifest has no unsent event and the code sends
        // no unknown one. Since sent is distinct, a duplicated manifest name also fails.
        Assert.Equal(sent, loaded.Select(e => e.Name).OrderBy(n => n));

        // Every trigger names one of SteamManager's achievements; every statistic is a SteamStat.
        var steamAchievements = typeof(SteamManager).GetNestedType("SteamAchievement", System.Reflection.BindingFlags.NonPublic);
        Assert.All(loaded.SelectMany(e => e.Triggers), t => Assert.True(Enum.IsDefined(steamAchievements, t.Name), t.Name));
        Assert.All(loaded.SelectMany(e => e.Constants), c => Assert.True(Enum.IsDefined(typeof(SteamManager.SteamStat), c.Name), c.Name));

        // And each goes through AchievementManager to the Steam stand-in without fault.
        AchievementManager.Instance.ResetAchievementProgress();
        try
        {
            // Each event is sent once with no second argument, so PLAY_SESSIONS reads exactly 1.
            foreach (var name in sent) AchievementManager.Instance.SendEvent(name);
            Assert.Equal(1, Stat("PLAY_SESSIONS"));
            Assert.True(Achieved("UYW_EGG_HUNTER"));
        }
        finally { AchievementManager.Instance.ResetAchievementProgress(); }
    }

    [Fact]
    public void ManifestEntriesLoadByTheirRules()
    {
        // Errors are counted from this mark, so errors logged earlier do not change the expected
        // 3.
        int errors = EngineHost.Errors.Count;
        var ev = new AchievementManager.Event();
        Assert.False(ev.LoadFromJSON(JsonMapper.ToObject(@"{""constants"": [], ""triggers"": []}")));

        // Of the seven constants only A (integer 3) and B (2.5) load. C and D have unknown types,
        // and the match is case-sensitive, so "add" fails. F's value is a string. G has no value,
        // and the last entry has no name. Trigger U has no name and is dropped. C, D and F make
        // the three logged errors.
        Assert.True(ev.LoadFromJSON(JsonMapper.ToObject(@"{""name"": ""E"", ""constants"": [
            {""name"": ""A"", ""type"": ""Add"", ""value"": 3},
            {""name"": ""B"", ""type"": ""Add"", ""value"": 2.5},
            {""name"": ""C"", ""type"": ""Multiply"", ""value"": 1},
            {""name"": ""D"", ""type"": ""add"", ""value"": 1},
            {""name"": ""F"", ""type"": ""Add"", ""value"": ""one""},
            {""name"": ""G"", ""type"": ""Add""},
            {""type"": ""Add"", ""value"": 1}],
            ""triggers"": [{""name"": ""T""}, {""id"": ""U""}]}")));
        Assert.Equal("E", ev.Name);
        Assert.Equal(new[] { "A", "B" }, ev.Constants.Select(c => c.Name));
        Assert.True(ev.Constants[0].IsInt);
        Assert.Equal(3.0, ev.Constants[0].Value);
        Assert.False(ev.Constants[1].IsInt);
        Assert.Equal(2.5, ev.Constants[1].Value);
        Assert.Equal(new[] { "T" }, ev.Triggers.Select(t => t.Name));
        // The unknown types and the unreadable value were logged as errors.
        Assert.Equal(3, EngineHost.Errors.Count - errors);
        EngineHost.Errors.RemoveRange(errors, 3);

        // An event with only a name has empty lists, so SendEvent can walk them.
        Assert.True(ev.LoadFromJSON(JsonMapper.ToObject(@"{""name"": ""Bare""}")));
        Assert.Empty(ev.Constants);
        Assert.Empty(ev.Triggers);
    }

    [Fact]
    public void DebugMenuButtonsSendTenSessionsAndAHundredMiniGames()
    {
        World.Boot();
        AchievementManager.Instance.ResetAchievementProgress();
        var menu = new GameObject("DebugController");
        menu.SetActive(false);
        var debug = menu.AddComponent<DebugController>();
        try
        {
            // The button handlers are called directly on the controller, with no click simulated.
            debug.Handle10SessionsPlayedClick();
            debug.Handle100MiniGamesPlayedClick();
            // From a reset, the two handlers give exactly 10 sessions and 100 mini-games, which
            // together unlock UYW_PARTY_ON.
            Assert.Equal(10, Stat("PLAY_SESSIONS"));
            Assert.Equal(100, Stat("MINI_GAMES_PLAYED"));
            Assert.True(Achieved("UYW_PARTY_ON"));
        }
        finally
        {
            AchievementManager.Instance.ResetAchievementProgress();
            UnityEngine.Object.Destroy(menu);
        }
    }
}

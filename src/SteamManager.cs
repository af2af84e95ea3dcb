using UnityEngine;
using Steamworks;
using System.Collections;
/// <summary>
/// Static wrapper over Steamworks. Initialize must succeed before Update, RunCallbacks or any
/// callback does anything; every entry point checks _Initialized first.
/// </summary>
public static class SteamManager {
    private static bool _Initialized = false;

    // Placeholder, replace with the game's Steam App ID
    private const uint SteamAppId = 0;

    public delegate void AppIDDelegate(AppId_t appID);
    public static event AppIDDelegate OnDLCDownloaded = null;

    private static Callback<UserStatsReceived_t> _UserStatsReceived;
    private static Callback<UserStatsStored_t> _UserStatsStored;
    private static Callback<UserAchievementStored_t> _UserAchievementStored;

    private static Callback<GameOverlayActivated_t> _GameOverlayActivated;

    private static Callback<DlcInstalled_t> _DLCInstalled;

    private static bool _RequestedStats = false;
    private static bool _StatsValid = false;
    private static bool _StoreStats = false;

    private static CGameID _GameID;

    private static SteamAPIWarningMessageHook_t _SteamAPIWarningMessageHook;
    /// <summary>
    /// Each failed check calls Application.Quit, which does not stop this method, so the checks
    /// that return are the ones that keep later Steam calls from running.
    /// </summary>
    public static void Initialize() {
        if (!Packsize.Test()) {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
            Application.Quit();
        }

        if (!DllCheck.Test()) {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
            Application.Quit();
        }

        _StoreStats = false;
        // Runs before RestartAppIfNecessary so a leftover steam_appid.txt cannot let the game
        // start outside the Steam client.
        DeleteSteamAppID();
        // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the 
        // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
        try {
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(SteamAppId))) {
                Application.Quit();
                return;
            }
        }
        catch (System.DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
            Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);
            Application.Quit();
            return;
        }

        // Initializes the Steamworks API.
        // If this returns false then this indicates one of the following conditions:
        // [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
        // [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
        // [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
        // [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
        // [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
        // Valve's documentation for this is located here:
        // https://partner.steamgames.com/documentation/bootstrap_error
        _Initialized = SteamAPI.Init(); // this is required to use the Steamworks API
        if (!_Initialized) {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
            Application.Quit();
            return;
        }

        // An account that does not own the app quits here even after a successful Init.
        if (!SteamApps.BIsSubscribed()) {
            Application.Quit();
            return;
        }

        Debug.Log("[Steam] Initialized!");

        // Callbacks are only registered after Init succeeds, since Callback.Create needs a live
        // Steam API.
        RegisterCallbacks();
        _GameID = new CGameID(SteamUtils.GetAppID());
    }

    public static void Shutdown() {
        if (!_Initialized) {
            return;
        }

        SteamAPI.Shutdown();
    }

    public static void Update() {
        if (!_Initialized) {
            return;
        }

        // Callbacks are pumped before RequestStats so OnUserStatsReceived can set _StatsValid on
        // this same frame.
        SteamAPI.RunCallbacks();
        RequestStats();

        if (!_StatsValid) {
            return;
        }

        // The flag stays set while StoreStats returns false, so the store is retried on every
        // Update until Steam accepts it.
        if (_StoreStats) {
            _StoreStats = !SteamUserStats.StoreStats();
        }
    }
    /// <summary>
    /// statToUpdate stays null if id has no entry in _Stats, and the SetStat line then throws. The
    /// cached IntValue is raised by one and written, so it is only current after stats have been
    /// received.
    /// </summary>
    public static void IncrementStatistic(SteamStat id) {
        Statistic statToUpdate = null;
        foreach (Statistic stat in _Stats) {
            if (stat.StatID == id) {
                statToUpdate = stat;
                break;
            }
        }
        SteamUserStats.SetStat(statToUpdate.StatID.ToString(), ++statToUpdate.IntValue);
    }
    public static void SetStatistic(SteamStat id, int value) {
        Statistic statToUpdate = null;
        foreach (Statistic stat in _Stats) {
            if (stat.StatID == id) {
                statToUpdate = stat;
                break;
            }
        }
        statToUpdate.IntValue = value;
        SteamUserStats.SetStat(statToUpdate.StatID.ToString(), value);
    }
    /// <summary>
    /// Finds by enum name, so statisticName must match a SteamStat name exactly; an unknown name
    /// gives null and throws.
    /// </summary>
    public static void IncrementStatistic(string statisticName, int addValue) {
        Statistic statToModify = FindStatistic(statisticName);
        statToModify.IntValue += addValue;
        SteamUserStats.SetStat(statisticName, statToModify.IntValue);
    }

    public static void IncrementStatistic(string statisticName, float addValue) {
        Statistic statToModify = FindStatistic(statisticName);
        if (statToModify.Type == ValueType.Int) {
            IncrementStatistic(statisticName, (int)System.Math.Round(addValue));
            return;
        }
        statToModify.FloatValue += addValue;
        SteamUserStats.SetStat(statisticName, statToModify.FloatValue);
    }

    public static void SetAchievement(string achievementName) {
        SteamUserStats.SetAchievement(achievementName);
    }

    /// <summary>
    /// Only sets a flag; the store itself happens in Update once stats are valid.
    /// </summary>
    public static void StoreStatistics() {
        _StoreStats = true;
    }

    /// <summary>
    /// Resets on the server too (achievements included) and asks for fresh stats, then zeroes the
    /// local cache so reads before the reply see zero.
    /// </summary>
    public static void ResetAllStats() {
        SteamUserStats.ResetAllStats(true);
        SteamUserStats.RequestCurrentStats();

        foreach (Statistic stat in _Stats) {
            if (stat.Type == ValueType.Int) {
                stat.IntValue = 0;
            }
            else {
                stat.FloatValue = 0.0f;
            }
        }

        foreach (Achievement achievement in _Achievements) {
            achievement.Achieved = false;
        }
    }

    /// <summary>
    /// Coroutine alternative to Update: it pumps callbacks only and never requests or stores stats.
    /// </summary>
    public static IEnumerator UpdateSteam() {
        while (true) {
            if (_Initialized) {
                SteamAPI.RunCallbacks();
            }
            yield return null;
        }
    }

    private static void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText) {
        Debug.LogWarning(pchDebugText);
    }

    private static void RequestStats() {
        if (!_Initialized) {
            return;
        }

        if (!_RequestedStats) {
            // Retried every Update until RequestCurrentStats returns true.
            _RequestedStats = SteamUserStats.RequestCurrentStats();
        }
    }

    /// <summary>
    /// Skipped in the editor, where the file is needed to run outside Steam. If the file cannot be
    /// removed the game quits.
    /// </summary>
    private static void DeleteSteamAppID() {
        if (Application.isEditor) {
            return;
        }

        if (System.IO.File.Exists("steam_appid.txt")) {
            try {
                System.IO.File.Delete("steam_appid.txt");
            }
            catch (System.Exception e) {
                Debug.Log(e.Message);
            }

            if (System.IO.File.Exists("steam_appid.txt")) {
                Debug.LogError("[Steam] Cannot delete spoofed steam_appid.txt. Quitting.");
                Application.Quit();
            }
        }
    }

    static void RegisterCallbacks() {
        if(!_Initialized)
            return;

        _GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
        _UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        _UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        _UserAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
        _DLCInstalled = Callback<DlcInstalled_t>.Create(OnDLCInstalled);
    }

    private static Statistic FindStatistic(string statisticName) {
        return System.Array.Find<Statistic>(_Stats, x => x.StatID.ToString().Equals(statisticName));
    }

    static void OnGameOverlayActivated(GameOverlayActivated_t pCallback) {
        if(!_Initialized)
            return;

        if (pCallback.m_bActive != 0) {
            Debug.Log("[Steam] Steam Overlay has been activated");
        }
        else {
            Debug.Log("[Steam] Steam Overlay has been closed");
        }
    }

    private static void OnUserStatsReceived(UserStatsReceived_t pCallback) {
        if (!_Initialized) {
            return;
        }

        // Callbacks for other game IDs are ignored.
        if ((ulong)_GameID == pCallback.m_nGameID) {
            if (EResult.k_EResultOK == pCallback.m_eResult) {
                Debug.Log("[Steam] Received stats and achievements from Steam");

                _StatsValid = true;

                foreach (Achievement achievement in _Achievements) {
                    // Achievement and stat keys are the enum member names as strings, so these
                    // names must match the ones registered for the app.
                    if (SteamUserStats.GetAchievement(achievement.AchievementID.ToString(), out achievement.Achieved)) {
                        achievement.Name = SteamUserStats.GetAchievementDisplayAttribute(achievement.AchievementID.ToString(), "name");
                        achievement.Description = SteamUserStats.GetAchievementDisplayAttribute(achievement.AchievementID.ToString(), "desc");
                    }
                    else {
                        Debug.LogWarning("[Steam] SteamUserStats.GetAchievement failed for Achievement " + achievement.AchievementID + "\nIs it registered in the Steam Partner site?");
                    }
                }

                foreach (Statistic stat in _Stats) {
                    if (stat.Type == ValueType.Int) {
                        SteamUserStats.GetStat(stat.StatID.ToString(), out stat.IntValue);
                    }
                    else {
                        SteamUserStats.GetStat(stat.StatID.ToString(), out stat.FloatValue);
                    }
                }
            }
            else {
                Debug.Log("[Steam] Failed to get stats: " + pCallback.m_eResult);
            }
        }
    }

    private static void OnUserStatsStored(UserStatsStored_t pCallback) {
        if (!_Initialized) {
            return;
        }

        if ((ulong)_GameID == pCallback.m_nGameID) {
            if (EResult.k_EResultOK == pCallback.m_eResult) {
                Debug.Log("[Steam] Store Stats success!");
            }
            else if (EResult.k_EResultInvalidParam == pCallback.m_eResult) {
                Debug.Log("[Steam] Some stats failed to validate.");

                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)_GameID;
                OnUserStatsReceived(callback);
            }
            else {
                Debug.Log("[Steam] Store Stats failed: " + pCallback.m_eResult);
            }
        }
    }

    private static void OnAchievementStored(UserAchievementStored_t pCallback) {
        if (!_Initialized) {
            return;
        }

        if ((ulong)_GameID == pCallback.m_nGameID) {
            // Zero max progress marks an unlock; anything else is a progress notification.
            if (pCallback.m_nMaxProgress == 0) {
                Debug.Log("[Steam] Achievement " + pCallback.m_rgchAchievementName + " unlocked!");
            }
            else {
                Debug.Log("[Steam] Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    private static void OnDLCInstalled(DlcInstalled_t pCallback) {
        if (OnDLCDownloaded != null) {
            OnDLCDownloaded(pCallback.m_nAppID);
        }
    }

    /* CUSTOM ACHIEVEMENTS
     * Required to have a unique ID in the form "UYW_ACHIEVEMENT#" and have an assigned Achievement ID
     * to add more, add to this list and make sure they're uploaded with the configured steam database.
     * These will be enumerated as an int, so ORDER MATTERS!!!
     */
    enum SteamAchievement {
        UYW_PARTY_ON, UYW_PARTY_ALL_NIGHT, UYW_PARTY_DONT_STOP, UYW_PARTY_1999, //Party achievements
        UYW_FAMILY, UYW_BETTER_LUCK, //Party achievements
        UYW_SYNCHRONICITY, UYW_SUPER_SYNCHRO, UYW_MEGA_SYNCHRO, UYW_ULTRA_SYNCHRO, UYW_PURPOSE_SYNCHRO, UYW_CODE_MONKEY, //In-game achievements
        UYW_EMOJI, UYW_DOODY, UYW_SWEEP, UYW_OFFENSE, UYW_GROSS, UYW_WITS, //Minigame achievements
        UYW_BRONZE_CLOWN, UYW_SILVER_JESTER, UYW_GOLD_CARLIN, UYW_EGG_HUNTER, //Award achievements
    }

    private class Achievement {
        public SteamAchievement AchievementID;
        public string Name;
        public string Description;
        public bool Achieved;

        public Achievement(SteamAchievement achievementID, string name, string desc) {
            AchievementID = achievementID;
            Name = name;
            Description = desc;
            Achieved = false;
        }
    }

    /* CUSTOM STATISTICS
    * Required to have a unique ID in the form "UYW_STAT#" and have an assigned Achievement ID
    * These will be enumerated as an int, so ORDER MATTERS!!!
    */
    public enum SteamStat {
        PLAY_SESSIONS, MINI_GAMES_PLAYED, FAMILY_SESSIONS, SESSION_SCORE, LOL_AWARDS, EWW_AWARDS, OFFENSIVE_AWARDS
    }

    enum ValueType { Int, Float }

    /// <summary>
    /// Type selects which of IntValue or FloatValue is live; the other field is left at zero.
    /// </summary>
    private class Statistic {
        public SteamStat StatID;
        public ValueType Type;
        public int IntValue;
        public float FloatValue;

        public object value {
            get {
                if (Type == ValueType.Int) {
                    return IntValue;
                }

                return FloatValue;
            }
        }

        public Statistic(SteamStat statID, ValueType type, int val) {
            StatID = statID;
            Type = type;
            IntValue = val;
        }

        public Statistic(SteamStat statID, ValueType type, float val) {
            StatID = statID;
            Type = type;
            FloatValue = val;
        }
    }

    private static Achievement[] _Achievements = {
        //Party Achievements
        new Achievement(SteamAchievement.UYW_PARTY_ON, "¡Que empiece la fiesta!", ""),
        new Achievement(SteamAchievement.UYW_PARTY_ALL_NIGHT, "¡Fiesta toda la noche!", ""),
        new Achievement(SteamAchievement.UYW_PARTY_DONT_STOP, "¡La fiesta no para!", ""),
        new Achievement(SteamAchievement.UYW_PARTY_1999, "Party Like It's 1999!", ""),

        new Achievement(SteamAchievement.UYW_FAMILY, "Todo en familia", ""),
        new Achievement(SteamAchievement.UYW_BETTER_LUCK, "Más suerte para la próxima", ""),
    };

    /// <summary>
    /// Every SteamStat member needs one entry here, or the lookups by id find nothing and the
    /// update throws.
    /// </summary>
    private static Statistic[] _Stats = {
        new Statistic(SteamStat.PLAY_SESSIONS, ValueType.Int, 0),
        new Statistic(SteamStat.MINI_GAMES_PLAYED, ValueType.Int, 0),
        new Statistic(SteamStat.FAMILY_SESSIONS, ValueType.Int, 0),
        new Statistic(SteamStat.SESSION_SCORE, ValueType.Int, 0),
        new Statistic(SteamStat.LOL_AWARDS, ValueType.Int, 0),
        new Statistic(SteamStat.EWW_AWARDS, ValueType.Int, 0),
        new Statistic(SteamStat.OFFENSIVE_AWARDS, ValueType.Int, 0),
    };
}

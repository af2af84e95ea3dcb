// Stand-in for Steamworks.NET's API classes (SteamAPI, SteamApps, SteamUserStats, SteamUtils,
// SteamFriends, Packsize, DllCheck): a licence and store service that refuses. There is no Steam
// client here, so the game must be relaunched through Steam and Init fails; nothing turns that off.
// Stats and achievements are held in memory so that the code's calls run.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static AppId_t AppID;

        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            AppID = unOwnAppID;
            Console.WriteLine("[Steam stand-in] Refused to run app " + unOwnAppID.m_AppId + " outside the Steam client: it must be relaunched through Steam.");
            return true;
        }

        public static bool Init()
        {
            Console.WriteLine("[Steam stand-in] Refused SteamAPI.Init: no Steam client and no licence.");
            return false;
        }

        public static void RunCallbacks() { }

        public static void Shutdown() { }
    }

    public static class SteamApps
    {
        private static readonly HashSet<uint> _InstalledDlc = new HashSet<uint>();

        public static bool BIsSubscribed() { return false; }

        public static bool BIsDlcInstalled(AppId_t appID) { return _InstalledDlc.Contains(appID.m_AppId); }

        /// <summary>For tests only: marks a DLC installed or not.</summary>
        public static void SetDlcInstalledForTest(AppId_t appID, bool installed)
        {
            if (installed) _InstalledDlc.Add(appID.m_AppId);
            else _InstalledDlc.Remove(appID.m_AppId);
        }
    }

    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> _IntStats = new Dictionary<string, int>();
        private static readonly Dictionary<string, float> _FloatStats = new Dictionary<string, float>();
        private static readonly HashSet<string> _Achieved = new HashSet<string>();

        public static bool SetStat(string pchName, int nData) { _IntStats[pchName] = nData; return true; }

        public static bool SetStat(string pchName, float fData) { _FloatStats[pchName] = fData; return true; }

        public static bool GetStat(string pchName, out int pData) { return _IntStats.TryGetValue(pchName, out pData); }

        public static bool GetStat(string pchName, out float pData) { return _FloatStats.TryGetValue(pchName, out pData); }

        public static bool SetAchievement(string pchName) { _Achieved.Add(pchName); return true; }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = _Achieved.Contains(pchName);
            return true;
        }

        // No achievement schema is held here, so there are no display names or descriptions.
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey) { return ""; }

        public static bool RequestCurrentStats() { return true; }

        public static bool StoreStats() { return true; }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            _IntStats.Clear();
            _FloatStats.Clear();
            if (bAchievementsToo) _Achieved.Clear();
            return true;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() { return SteamAPI.AppID; }

        public static bool IsOverlayEnabled() { return false; }
    }

    public static class SteamFriends
    {
        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            Console.WriteLine("[Steam stand-in] Refused to open the store overlay for app " + nAppID.m_AppId + ": there is no overlay.");
        }
    }

    public static class Packsize
    {
        public static bool Test() { return true; }
    }

    public static class DllCheck
    {
        public static bool Test() { return true; }
    }
}

// Stand-in for Steamworks.NET's value types, callback structs, enums and Callback<T>: the fields
// and members SteamManager and DLCManager use.
using System;
using System.Text;

namespace Steamworks
{
    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CGameID
    {
        private readonly ulong m_GameID;

        public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }

        public static explicit operator ulong(CGameID gameID) { return gameID.m_GameID; }
    }

    public enum EResult { k_EResultOK = 1, k_EResultInvalidParam = 8 }

    public enum EOverlayToStoreFlag { k_EOverlayToStoreFlag_None }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public struct DlcInstalled_t
    {
        public AppId_t m_nAppID;
    }

    /// <summary>A registered handler for one callback type. Nothing posts callbacks here.</summary>
    public class Callback<T>
    {
        public Action<T> Handler { get; private set; }

        private Callback(Action<T> handler) { Handler = handler; }

        /// <summary>
        /// Create only keeps the handler, whereas Steamworks.NET's Create also registers it so that
        /// SteamAPI.RunCallbacks calls it when Steam posts a result.
        /// </summary>
        public static Callback<T> Create(Action<T> func) { return new Callback<T>(func); }
    }
}

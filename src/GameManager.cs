/*
 * Holds session-wide game state as a singleton: the round counter, mode, language, player flags
 * and the voice-over clip sets assigned in the inspector. Init reads the saved new-player flag.
 * ResetPartyModeGame clears scores and the round, and each AdvanceGame call moves the round
 * forward and loads the next mini-game scene. The getter methods choose French or default clip
 * arrays from the current language, which only SetCurrentLangage changes. BackToLobby tears down
 * the room and users and reloads the lobby, and ToggleInput gates UI input through the assigned
 * EventSystem.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GameManager : Singleton<GameManager>
{
    public enum LanguageSettings
    {
        English,
        French
    }

    public bool StartupShown { get; set; }

    /// <summary>
    /// Current round within the game
    /// </summary>
    public int CurrentRound { get; private set; }

    /// <summary>
    /// Enum describing game mode, Party or Debug
    /// </summary>
    public GameMode CurrentMode { get; set; }

    /// <summary>
    /// Ignore user input
    /// </summary>
    public bool InputEnabled { get; set; }

    /// <summary>
    /// Is this the first time the player is playing?
    /// </summary>
    public bool NewPlayer { get; set; }

    /// <summary>
    /// Determines whether old school content gets loaded
    /// </summary>
    public ContentManager.Content ContentOverride { get; set; }

    /// <summary>
    /// Determines whether to show house answers
    /// </summary>
    public bool HouseAnswerOverride { get; set; }

    /// <summary>
    /// Is this still the first decoy made this session?
    /// </summary>
    public bool IsFirstDecoy { get; set; }

    public bool IsInGame { get; set; }

    public bool FamilyMode { get; set; }
    public bool LetsPlayMode { get; set; }
    public bool SpectatorMode { get; set; }

    public string PasswordToJoin { get; set; }

    /// <summary>
    /// Starts true, so house answers are on until something sets this to false.
    /// </summary>
    private bool _HouseAnswers = true;
    public bool HouseAnswers
    {
        get { return _HouseAnswers; }
        set { _HouseAnswers = value; }
    }

    public bool EnableVoiceOver { get; set; }

    public bool IsFirstSession { get; set; }

    /// <summary>
    /// These flags follow Party mode's order: rounds 1 and 4 are SubTheTitle, 2 and 5 ExtraExtra, 3
    /// and 6 BlankoMatic, and 7 SurveySays. Each flag is therefore true only during the first play
    /// of that game, and only in Party mode, since the other modes never change CurrentRound.
    /// </summary>
    public bool IsFirstSubTheTitle                  { get { return (CurrentRound == 1); } }
    public bool IsFirstExtraExtra                   { get { return (CurrentRound == 2); } }
    public bool IsFirstBlankoMatic                  { get { return (CurrentRound == 3); } }
    public bool IsFinalRound                        { get { return (CurrentRound == 7); } }

    public LanguageSettings CurrentLanguage         { get { return _CurrentLanguage; } }

    [Header("Voice Over")]
    public AudioClip[] HouseAnswerClips;
    public AudioClip[] TutorialDecoyClips;
    public AudioClip[] DecoyClips;
    public AudioClip[] AnswerRevealClips;
    public AudioClip[] VoteSweepClips;
    public AudioClip[] VotingRound2VO;
    public AudioClip[] VoteRevealVO;
    public AudioClip[] VotingTimeVO;
    public AudioClip[] ThirtySecondWarningVO;
    public AudioClip[] FifteenSecondWarningVO;
    public AudioClip SixSkullsSecretCode;
    public AudioClip HatsSecretCode;
    public AudioClip PeachesEggplantsCode;

    [Header("Sound")]
    public AudioClip[] ClinkClips;
    public AudioClip Tick30s;
    public AudioClip Tick15s;
    public AudioClip TimerAlarm;

    [Header("Font")]
    public TMP_FontAsset EmojiFont;

    // Hidden Stuff
    public bool HatsSecretCodeTriggered { get; set; }

    [SerializeField]
    private EventSystem _EventSystem;

    /// <summary>
    /// Mirrors the ten language-dependent arrays above for the French set. The single secret-code
    /// clips have no French counterpart.
    /// </summary>
    [Serializable]
    public class VoiceOverClips
    {
        public AudioClip[] HouseAnswerClips;
        public AudioClip[] TutorialDecoyClips;
        public AudioClip[] DecoyClips;
        public AudioClip[] AnswerRevealClips;
        public AudioClip[] VoteSweepClips;
        public AudioClip[] VotingRound2VO;
        public AudioClip[] VoteRevealVO;
        public AudioClip[] VotingTimeVO;
        public AudioClip[] ThirtySecondWarningVO;
        public AudioClip[] FifteenSecondWarningVO;
    }

    /// <summary>
    /// None is the default for CurrentMode, and AdvanceGame does nothing for it beyond setting
    /// IsInGame.
    /// </summary>
    public enum GameMode
    {
        None,
        Party,
        Quick,
        Debug
    }

    /// <summary>
    /// Filled in the inspector. The getters below return these arrays whenever CurrentLanguage is
    /// French.
    /// </summary>
    public VoiceOverClips FrenchVO = new VoiceOverClips();

    /// <summary>
    /// Only SetCurrentLangage writes this field, and it defaults to English, the first enum value.
    /// </summary>
    private LanguageSettings _CurrentLanguage;

    protected override void Init()
    {
        base.Init();

        // A stored 0 makes this a new player, and any other value marks a returning one.
        // HandleNoClick in AreYouNewController and ResetPartyModeGame both write 1 here.
        NewPlayer = SaveManager.Instance.GetInt(GameConstants.NewPlayer) == 0;
        IsFirstDecoy = true;
        IsInGame = false;
        IsFirstSession = true;
    }

    /// <summary>
    /// Each getter below returns the French array when the language is French and the default field
    /// otherwise. It returns the array itself, so changing its elements changes the stored set.
    /// </summary>
    public AudioClip[] GetVotingRound2VO()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.VotingRound2VO;

        return VotingRound2VO;
    }

    public AudioClip[] GetVotingTimeVO()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.VotingTimeVO;

        return VotingTimeVO;
    }

    public AudioClip[] GetThirtySecondWarningVO()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.ThirtySecondWarningVO;

        return ThirtySecondWarningVO;
    }

    public AudioClip[] GetFifteenSecondWarningVO()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.FifteenSecondWarningVO;

        return FifteenSecondWarningVO;
    }

    public AudioClip[] GetAnswerRevealClips()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.AnswerRevealClips;

        return AnswerRevealClips;
    }

    public AudioClip[] GetVoteRevealVO()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.VoteRevealVO;

        return VoteRevealVO;
    }

    public AudioClip[] GetHouseAnswerClips()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.HouseAnswerClips;

        return HouseAnswerClips;
    }

    public AudioClip[] GetTutorialDecoyClips()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.TutorialDecoyClips;

        return TutorialDecoyClips;
    }

    public AudioClip[] GetDecoyClips()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.DecoyClips;

        return DecoyClips;
    }

    public AudioClip[] GetVoteSweepClips()
    {
        if (CurrentLanguage == LanguageSettings.French)
            return FrenchVO.VoteSweepClips;

        return VoteSweepClips;
    }

    public void ResetPartyModeGame()
    {
        // Playing a party game ends new-player status for good: the flag is cleared and 1 is
        // saved, which Init reads on the next launch.
        if (NewPlayer)
        {
            NewPlayer = false;
            SaveManager.Instance.SetInt(GameConstants.NewPlayer, 1);
            SaveManager.Instance.Save();
        }

        // Round 0 makes the next AdvanceGame start at SubTheTitle as round 1.
        CurrentRound = 0;
        // Scores and reactions are cleared in place on each user; no user is removed.
        for (int i = 0; i < UserManager.Instance.Users.Count; ++i)
        {
            UserManager.User user = UserManager.Instance.Users[i];
            user.Score = 0;
            user.Reactions.Clear();
        }
    }

    /// <summary>
    /// This is a coroutine, so it only runs when started with StartCoroutine, and each step after a
    /// yield runs on a later frame.
    /// </summary>
    public IEnumerator BackToLobby()
    {
        // The room and all users are torn down before the new room is requested, so the Lobby
        // scene loads with an empty user list.
        IsInGame = false;
        WebSocketsManager.Instance.DestroyRoom(false);
        UserManager.Instance.ClearAllUsers();
        UserManager.Instance.ClearSpectators();

        // Request new room id so people can't rejoin a room
        WebSocketsManager.Instance.RequestNewRoom();

        // The static overlay covers the scene load. It is hidden 0.34 seconds after Lobby finishes
        // loading, right after the title music starts.
        LoadingScreen.Instance.TVStatic.SetActive(true);
        AudioManager.Instance.PlaySound("TVStatic");
        yield return SceneLoader.Instance.LoadSceneCoroutine("Lobby", Color.white);

        yield return Yielders.Seconds(0.34f);
        AudioManager.Instance.PlayTitleMusic();
        LoadingScreen.Instance.TVStatic.SetActive(false);
    }

    public void AdvanceGame()
    {
        IsInGame = true;

        switch (CurrentMode)
        {
            case GameMode.Party:
                {
                    // The phase is taken before the increment. Round 0 gives phase 0 and becomes
                    // round 1 (SubTheTitle), and round 4 gives phase 1 and becomes round 5
                    // (ExtraExtra). Round 6 gives phase 0 but becomes round 7, which IsFinalRound
                    // sends to SurveySays instead.
                    int roundPhase = CurrentRound % 3;
                    CurrentRound++;

                    if (IsFinalRound)
                    {
                        SceneLoader.Instance.LoadScene("SurveySays", Color.black, 7f);
                    }
                    else
                    {
                        switch (roundPhase)
                        {
                            case 0:
                                SceneLoader.Instance.LoadScene("SubTheTitle", Color.black, 8f);
                                break;
                            case 1:
                                SceneLoader.Instance.LoadScene("ExtraExtra", Color.black, 7f);
                                break;
                            case 2:
                                SceneLoader.Instance.LoadScene("BlankoMatic", Color.black, 6f);
                                break;
                        }
                    }

                    // Sent on every Party advance, including the final SurveySays round.
                    AchievementManager.Instance.SendEvent("MINI_GAME_PLAYED", null);
                    break;
                }
            case GameMode.Quick:
                {
                    // Quick mode counts no rounds and simply reloads whatever scene is active.
                    SceneLoader.Instance.LoadScene(SceneManager.GetActiveScene().name, Color.black, 3f);
                    break;
                }
            case GameMode.Debug:
                {
                    SceneLoader.Instance.LoadScene("Debug", Color.black, 0f);
                    break;
                }
        }
    }

    /// <summary>
    /// Disabling the EventSystem stops UI clicks and navigation too. InputEnabled is only a flag
    /// for other code to read.
    /// </summary>
    public void ToggleInput(bool enabled)
    {
        InputEnabled = enabled;
        _EventSystem.enabled = enabled;
    }

    /// <summary>
    /// Only later getter calls see the new language; clip arrays already fetched keep the old one.
    /// </summary>
    public void SetCurrentLangage(LanguageSettings lang)
    {
        _CurrentLanguage = lang;
    }
}

/// <summary>
/// Collects shared string keys and voice-over cue identifiers as constants. The first group are key
/// names; NewPlayer is the one shown in use, as the SaveManager key for the new-player flag. The
/// later groups name voice-over cues per game or phase, some as single strings and some as arrays.
/// </summary>
public class GameConstants
{
    public const string FamilyMode = "FamilyMode";
    public const string LetsPlayMode = "LetsPlayMode";
    public const string SpectatorMode = "SpectatorMode";
    /// <summary>
    /// Unlike the keys around it, this value is not the constant's own name, so read it only
    /// through this constant.
    /// </summary>
    public const string FullscreenMode = "Screenmanager Is Fullscreen mode";
    public const string PasswordToJoin = "PasswordToJoin";
    public const string VoiceOver = "VoiceOver";
    public const string CurrentLanguage = "CurrentLanguage";
    public const string MusicVolume = "MusicVolume";
    public const string SoundVolume = "SoundVolume";
    /// <summary>
    /// GameManager.Init reads this key, and a stored 1 marks a returning player.
    /// </summary>
    public const string NewPlayer = "NewPlayer";
    public const string HouseAnswers = "HouseAnswers";

    // ENTER ROOM
    public const string VoiceOverLobbyEnterRoomCode = "phvo2B";

    // SETTINGS
    public const string VoiceOverLobbyEnterPartyModeNoNewPlayer = "phvo4B";

    // WINNER
    public const string VoiceOverAllGamesWinnerAnnouncementSingle = "CUE 16";
    public const string VoiceOverAllGamesWinnerAnnouncementTie = "CUE 16";

    // ALL GAMES : ANSWER REVEAL
    public readonly static string[] VoiceOverAllGamesAnswerReveal = new string[] { "phvo7A", "phvo7B", "phvo7C", "phvo7D", "phvo7E", "phvo7F" };

    // ALL GAMES : VOTE REVEAL
    public readonly static string[] VoiceOverAllGamesVoteReveal = new string[] { "phvo9A", "phvo9B", "phvo9C", "phvo9D", "phvo9E", "phvo9F" };

    // SUB THE TITLE
    public readonly static string[] VoiceOverAllGamesHouseAnswer = new string[] { "CUE 5A", "CUE 5B", "CUE 5C", "CUE 5D" };
    /// <summary>
    /// These cue arrays hold two and one entries, and the title sets below hold one or two.
    /// </summary>
    public readonly static string[] VoiceOverAllGamesPuntAnswer = new string[] { "CUE 7A", "CUE 7B" };
    public readonly static string[] VoiceOverAllGamesPuntTutorial = new string[] { "CUE 6" };
    public const string VoiceOverSubTheTitleTimeToVoteTutorial = "phvo8A";
    public const string VoiceOverSubTheTitleTotalScoreTutorial = "phvo12A";
    public readonly static string[] VoiceOverSubTheTitleTitle = new string[] { "CUE 3A", "CUE 3B" };

    // EXTRA EXTRA
    public readonly static string[] VoiceOverExtraExtraTitle = new string[] { "CUE 9" };

    // BLANKO MATIC
    public readonly static string[] VoiceOverBlankoMaticTitle = new string[] { "CUE 10A", "CUE 10B" };

    // SURVEY SAYS
    public readonly static string[] VoiceOverSurveySaysTitle = new string[] { "CUE 11" };
    public const string VoiceOverSurveySaysGameplayTutorial = "CUE 12";
    public const string VoiceOverSurveySaysGameplayNonTutorial = "CUE 12";

    // AWARDS
    public const string VoiceOverAwardsLolz = "CUE 13";
    public const string VoiceOverAwardsGross = "CUE 14";
    public const string VoiceOverAwardsFreeSpeech = "CUE 15";
}

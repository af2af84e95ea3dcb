/// <summary>
/// Sound and voice-over keys. A key given with clips names the saved variant ("SFX_"/"VO_" + key);
/// a key given alone is the sound's ID in AudioManager's table or its file under Audio/Sounds.
/// </summary>
public static class Sounds
{
    public static class Event
    {
        public static class Generic
        {
            public const string Bell = "Bell";
            public const string VotingRound2 = "VotingRound2";
            public const string VotingTime = "VotingTime";
            public const string ThirtySecondWarning = "ThirtySecondWarning";
            public const string FifteenSecondWarning = "FifteenSecondWarning";
            public const string JinglesVoteWin = "JinglesVoteWin";
            public const string JinglesDecoyWin = "JinglesDecoyWin";
            public const string VoteSweep = "VoteSweep";
        }

        public static class UI
        {
            public const string Clink = "Clink";
        }

        public static class TPoints
        {
            public const string Register = "Register";
            public const string Decoy = "Decoy";
        }
    }
}

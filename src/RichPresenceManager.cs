/*
 * Holds a fixed table from rich presence IDs to display text, and a static setter taking such an
 * ID.
 */
using System.Collections.Generic;

public class RichPresenceManager {
    /// <summary>
    /// Keys are rich presence IDs; values are the player-facing status lines.
    /// </summary>
    static Dictionary<string, string> PS4Strings = new Dictionary<string, string>
    {
        {"UYW_RP_BlankOMatic", "Punching Cards in Blank-o-Matic!"},
        {"UYW_RP_ExtraExtra", "Headlining Photos in Extra, Extra!"},
        {"UYW_RP_SubTheTitle", "Destroying Cinema in Sub The Title!"},
        {"UYW_RP_SurveySays", "Settling the Score in Survey Says!"},
        {"UYW_RP_FinalScore", "Calculating the Final Score!"},
        {"UYW_RP_WaitingForPlayers", "Waiting for Players!"}
    };
    /// <summary>
    /// Its body is empty, so calling it changes nothing.
    /// </summary>
    public static void SetRichPresence(string richPresenceID)
    {
    }

}

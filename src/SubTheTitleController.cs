/// <summary>
/// The Sub The Title game itself is not part of this build; only the path of its countdown movie,
/// which the credits play too, is kept.
/// </summary>
public class SubTheTitleController
{
    public static string CountdownMoviePath = "Videos/SubTheTitle/Countdown";
}

/*
 * Compile-time build settings: enums for the release type, platform, architecture and
 * distribution, with constants picking one value of each, plus a version string and a build
 * timestamp.
 */
using System;

public static class BuildConstants
{
    public enum ReleaseType : int
    {
        None = 0,
        Debug__Non_Steam_ = 1,
        Debug__Steam_ = 2,
        Release__Non_Steam_ = 3,
        Release__Steam_ = 4
    }
    
    public enum Platform : int
    {
        None = 0,
        OSX = 1,
        PC = 2
    }
    
    public enum Architecture : int
    {
        None = 0,
        OSX_Universal = 1,
        Windows_x64 = 2
    }

    /// <summary>
    /// Only None is defined, so None is the only named value the distribution constant can take.
    /// </summary>
    public enum Distribution : int
    {
        None = 0,
		
    }


    /// <summary>
    /// DateTime cannot be a const, so the timestamp is a static readonly field built from a raw
    /// tick count (100-nanosecond intervals since the DateTime epoch).
    /// </summary>
    public static readonly DateTime buildDate = new DateTime(636754560874781194L);
    public const string version = "1.0.655.2566";

	public const ReleaseType releaseType = ReleaseType.Release__Steam_;
	public const Platform platform = Platform.PC;
	public const Architecture architecture = Architecture.Windows_x64;
	public const Distribution distribution = Distribution.None;
}

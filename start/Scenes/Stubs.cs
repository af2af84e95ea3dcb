// Scenes and prefabs not yet built out: filled by later work.
namespace Start
{
    public static partial class SceneTable
    {
        static void BuildSplash() { }
        static void BuildLobby() { }
        static void BuildBlankoMatic() { }
        static void BuildBookIt() { }
        static void BuildSurveySays() { }
        static void BuildCredits() { }
        static void BuildDebug() { }
        static void RegisterPrefabs() { }
    }
}

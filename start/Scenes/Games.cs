// The game scenes (BlankoMatic, BookIt, SurveySays) and the Book It book prefabs: not yet built out.
namespace Start
{
    public static partial class SceneTable
    {
        static void BuildBlankoMatic() { }
        static void BuildBookIt() { }
        static void BuildSurveySays() { }
        static void RegisterPrefabs() { }
    }
}

// Credits scene: not yet built out (the engine fills its unset references with blank placeholders).
namespace Start
{
    public static partial class SceneTable
    {
        static void BuildCredits() { }
    }
}

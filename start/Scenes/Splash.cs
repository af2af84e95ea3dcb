// Splash scene: the splash controller, the developer intro with its animation clip, the splash
// movie player with the image it shows on, and the title voice-overs (one clip per language).
// The other canvas groups and the camera are blank placeholders.
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneTable
    {
        static void BuildSplash()
        {
            var canvas = Make("Canvas", null, typeof(RectTransform));
            var splash = Add<SplashController>(Make("SplashController"));

            splash.DeveloperSplash = Add<CanvasGroup>(Make("DeveloperSplash", canvas.transform, typeof(RectTransform)));
            splash.DeveloperIntro = Add<Animation>(splash.DeveloperSplash.gameObject);
            splash.DeveloperIntro.clip = new AnimationClip { name = "DeveloperIntro", length = 3f };

            var movie = Make("SplashMovie", canvas.transform, typeof(RectTransform));
            splash.SplashMovie = Add<MoviePlayer>(movie);
            splash.SplashMovie.Target = Add<RawImage>(movie);

            splash.SplashVO = new[] { Clip("SplashVO", 2f) };
            splash.FrenchSplashVO = new[] { Clip("FrenchSplashVO", 2f) };
        }
    }
}

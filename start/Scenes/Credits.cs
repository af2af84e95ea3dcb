// Credits scene: the credits controller with its platform hint icons, hidden until it shows the
// one for the last active controller. The screen image, movie player and camera are blank
// placeholders.
using UnityEngine;

namespace Start
{
    public static partial class SceneTable
    {
        static void BuildCredits()
        {
            var canvas = Make("Canvas", null, typeof(RectTransform));
            var credits = Add<CreditsController>(Make("CreditsController"));
            GameObject Icon(string name) => Hidden(name, canvas.transform);
            credits.DesktopIcon = Icon("DesktopIcon");
            credits.PS4Icon = Icon("PS4Icon");
            credits.WiiUIcon = Icon("WiiUIcon");
            credits.SwitchIcon = Icon("SwitchIcon");
            credits.XboxOneIcon = Icon("XboxOneIcon");
            credits.Xbox360Icon = Icon("Xbox360Icon");
        }
    }
}

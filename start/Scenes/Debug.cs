// Debug scene: the debug menu. DebugController copies its prompt button template (a
// DebugPromptButton on an object carrying a Button, waiting under an inactive holder) into Content,
// one per content entry, and syncs the house answer override toggle.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Start
{
    public static partial class SceneTable
    {
        static void BuildDebug()
        {
            var debug = Add<DebugController>(Make("DebugMenu", null, typeof(RectTransform)));
            var button = Make("PromptButton", Hidden("Templates", debug.transform).transform, typeof(Button));
            debug.Template = Add<DebugPromptButton>(button);
            debug.Template.PromptText = Add<TextMeshProUGUI>(Make("Label", button.transform));
            debug.Content = Make("Prompts", debug.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            debug.HouseAnswerOverrideToggle = Make("HouseAnswerOverride", debug.transform, typeof(Toggle)).GetComponent<Toggle>();
        }
    }
}

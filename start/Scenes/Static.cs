// Static: the persistent singletons, in the order their first uses need them.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Start
{
    public static partial class SceneTable
    {
        static void BuildStatic()
        {
            var camera = Add<Camera>(Make("Main Camera"));
            var eventSystem = Add<EventSystem>(Make("EventSystem"));

            Add<SaveManager>(Make("SaveManager"));
            var gameManager = Add<GameManager>(Make("GameManager"));
            // The field name is a plain string, so the compiler will not catch a renamed field.
            Set(gameManager, "_EventSystem", eventSystem);
            gameManager.ClinkClips = new[] { Clip("Clink1"), Clip("Clink2"), Clip("Clink3") };
            // The emoji font's glyph table: the emoji the code names.
            gameManager.EmojiFont = new TMPro.TMP_FontAsset { name = "Emoji" };
            // Each emoji is a surrogate pair of two chars; ConvertToUtf32 at index 0 keys its
            // glyph by the whole code point.
            foreach (string emoji in new[] { "💩", "🍑", "🍆", "💀" })
                gameManager.EmojiFont.characterDictionary[char.ConvertToUtf32(emoji, 0)] = new TMPro.TMP_Glyph();
            Add<ContentManager>(Make("ContentManager"));
            Add<AchievementManager>(Make("AchievementManager"));
            var dlc = Add<DLCManager>(Make("DLCManager"));
            Set(dlc, "_DLCDefinitions", new System.Collections.Generic.List<DLCManager.DLCDefinition>
            {
                new DLCManager.DLCDefinition { ContentID = "dlc1", SteamAppID = 1001 }
            });

            var sockets = Make("WebSocketsManager");
            Add<SocketIO.SocketIOComponent>(sockets);
            Add<WebSocketsManager>(sockets);
            Add<UserManager>(Make("UserManager"));

            Add<SceneLoader>(Make("SceneLoader")).StaticCamera = camera;

            var spinner = Add<SpinnerController>(Make("Spinner"));
            spinner.Container = Make("Container", spinner.transform);
            spinner.Container.SetActive(false);
            spinner.Spinner = Make("SpinnerImage", spinner.Container.transform);
            spinner.CopyrightNotice = Make("Copyright", spinner.Container.transform);

            Add<FirstLoadController>(Make("FirstLoadController")).SceneToLoad = "Splash";
        }
    }
}

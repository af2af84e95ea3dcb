// Lobby scene: the title, the main menu, the party screen with the player badges, the controller
// hints and the intro animation. Every other reference is left to the engine's blank placeholders.
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class SceneTable
    {
        static void BuildLobby()
        {
            var canvas = Make("LobbyCanvas", null, typeof(RectTransform)).transform;
            var lobby = Add<LobbyController>(Make("LobbyController"));

            // The badge template: a ticket whose texts and images are filled under it, so each copy
            // has its own.
            lobby.UserTemplate = Make("UserTemplate", canvas, typeof(RectTransform));
            Add<UserScore>(lobby.UserTemplate);

            lobby.MenuContainer = Make("MenuContainer", canvas, typeof(RectTransform));
            lobby.GameModesContainer = Make("GameModesContainer", lobby.MenuContainer.transform, typeof(RectTransform));
            lobby.PartyModeButton = Make("PartyModeButton", lobby.GameModesContainer.transform, typeof(Button));
            Add<NavigationHelper>(lobby.MenuContainer).Selectable = lobby.PartyModeButton.GetComponent<Button>();

            lobby.UsersContainer = Make("UsersContainer", canvas, typeof(RectTransform));
            var users = lobby.UsersContainer.transform;
            lobby.UserContent = (RectTransform)Make("Users", users, typeof(RectTransform)).transform;
            lobby.PlayButton = Make("PlayButton", users, typeof(Button)).GetComponent<Button>();
            lobby.QuitButton = Make("QuitButton", users, typeof(Button)).GetComponent<Button>();
            Add<NavigationHelper>(lobby.UsersContainer).Selectable = lobby.QuitButton;
            lobby.UsersContainer.SetActive(false);

            lobby.GeneratingRoomCodeText = Hidden("GeneratingRoomCodeText", canvas);

            // The controller hints: each group hidden until the lobby picks one; its menu hint shows
            // after the intro, its submit hint until the title is left.
            GameObject Hint(string name, Transform group, bool active)
            {
                var hint = Make(name, group);
                hint.SetActive(active);
                return hint;
            }
            (GameObject, GameObject, GameObject) Hints(string name, string submit)
            {
                var group = Hidden(name + "Group", canvas);
                return (group, Hint(name + "MenuButton", group.transform, false), Hint(name + submit, group.transform, true));
            }
            (lobby.KeyboardGroup, lobby.KeyboardMenuButton, lobby.KeyboardEnterButton) = Hints("Keyboard", "EnterButton");
            (lobby.Xbox360Group, lobby.Xbox360MenuButton, lobby.Xbox360AButton) = Hints("Xbox360", "AButton");
            (lobby.PS4Group, lobby.PS4MenuButton, lobby.PS4XButton) = Hints("PS4", "XButton");

            Animation Anim(string name, params (string name, float length)[] clips)
            {
                var anim = Add<Animation>(Make(name, canvas));
                foreach (var (clip, length) in clips)
                    anim.AddClip(new AnimationClip { name = clip, length = length }, clip);
                return anim;
            }
            lobby.CameraAnim = Anim("CameraAnim");
            lobby.CameraAnim.clip = new AnimationClip { name = "LobbyIntro", length = 3f };
            lobby.MainMenuAnim = Anim("MainMenuAnim");
            lobby.MainMenuAnim.clip = new AnimationClip { name = "LobbyMainMenu", length = 1f };
            lobby.ConsoleRotate = Anim("ConsoleRotate", ("LobbyConsoleRotate", 0.5f), ("LobbyConsoleRotateOut", 0.5f));

            lobby.LobbyAudioClips = new[] { Clip("VO 2.1 Enter the room code", 4f) };
            lobby.UseYourWordsIntroClips = new[] { Clip("VO 4.1 Use your words", 3f) };
            lobby.ImpatientVO = new[] { Clip("VO 3.1 Impatient", 3f) };
            lobby.FrenchLobbyAudioClips = new[] { Clip("VO 2.1 (FR)", 4f) };
            lobby.FrenchUseYourWordsIntroClips = new[] { Clip("VO 4.1 (FR)", 3f) };
            lobby.FrenchImpatientVO = new[] { Clip("VO 3.1 (FR)", 3f) };
        }
    }
}

// StaticCanvas: the persistent screen pieces: audio, the loading screen, the popups and their manager.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Start
{
    public static partial class SceneTable
    {
        /// <summary>Every music ID the game plays, each with a plain and a Let's Play clip.</summary>
        public static readonly string[] MusicIDs = { "Title", "InactiveUsers", "STT_Title", "EE_Title", "BM_Title", "SS_Theme", "BM_Theme", "Extra Extra - Gameplay" };

        /// <summary>The sounds the code plays by their name alone, each with a blank clip.</summary>
        static readonly string[] SoundIDs = { "TVStatic", Sounds.Event.Generic.Bell, Sounds.Event.TPoints.Register, Sounds.Event.TPoints.Decoy, "Buzzer" };

        static void BuildStaticCanvas()
        {
            var canvas = Make("Canvas", null, typeof(RectTransform));

            // SettingsController goes first: AudioManager subscribes to it when it wakes.
            BuildSettings(canvas.transform);

            var audio = Add<AudioManager>(Make("AudioManager"));
            Set(audio, "_VoiceOverAudioSource", Add<AudioSource>(Make("VoiceOver", audio.transform)));
            Set(audio, "_MusicAudioSource", Add<AudioSource>(Make("Music", audio.transform)));
            // There is one entry per music ID, each with two clips: "Title" loads the clip Title
            // and the Let's Play clip "Title (LPM)".
            var music = new AudioManager.MusicEntry[MusicIDs.Length];
            for (int i = 0; i < MusicIDs.Length; i++)
                music[i] = new AudioManager.MusicEntry { ID = MusicIDs[i], Clip = Clip(MusicIDs[i]), LPMClip = Clip(MusicIDs[i] + " (LPM)") };
            Set(audio, "_Music", music);
            // A sound entry needs only one clip, named by the ID itself.
            Set(audio, "_SFX", System.Array.ConvertAll(SoundIDs, id => new AudioManager.AudioEntry { ID = id, Clip = Clip(id) }));

            var loading = Add<LoadingScreen>(Make("LoadingScreen", canvas.transform, typeof(RectTransform)));
            // Each theme's loading container is a LoadingContainer on its own object under the
            // loading screen.
            LoadingContainer Container(string name) => Add<LoadingContainer>(Hidden(name, loading.transform));
            loading.BasicContainer = Container("BasicContainer");
            loading.SubTheTitleContainer = Container("SubTheTitleContainer");
            loading.ExtraExtraContainer = Container("ExtraExtraContainer");
            loading.BlankoMaticContainer = Container("BlankoMaticContainer");
            loading.SurveySaysController = Container("SurveySaysContainer");
            loading.TVStatic = Hidden("TVStatic", loading.transform);

            Add<PopupManager>(Make("PopupManager"));

            var error = Make("ErrorPopup", canvas.transform, typeof(RectTransform));
            MakePopup(error);
            Add<ErrorController>(error);

            var inactive = Make("InactiveUsersPopup", canvas.transform, typeof(RectTransform));
            var inactiveUsers = Add<InactiveUsersController>(inactive);
            MakePopup(inactive);
            // This reads the Popup from this object, so it has to follow MakePopup; the users list
            // goes into that popup's Container.
            inactiveUsers.UserContent = Make("Users", inactiveUsers.GetComponent<Popup>().Container, typeof(RectTransform)).transform;
            // The template hangs off the popup object itself, not off the Users object above.
            inactiveUsers.UserTemplate = Add<UserScore>(Hidden("UserTemplate", inactive.transform));

            BuildMenu(canvas.transform);

            var dlcPopup = Make("DLCPopup", canvas.transform, typeof(RectTransform));
            var dlc = Add<DLCController>(dlcPopup);
            Set(dlc, "_Popup", MakePopup(dlcPopup));
            // The button goes in the Popup's Container, so this line must follow MakePopup on the
            // same object.
            Set(dlc, "_DLC1Button", Make("DLC1Button", dlcPopup.GetComponent<Popup>().Container, typeof(Button)).GetComponent<Button>());

            var debugText = Make("DebugText", canvas.transform);
            Add<TextMeshProUGUI>(debugText);
            Add<DebugText>(debugText);
        }

        static void BuildMenu(Transform canvas)
        {
            var menu = Make("MenuPopup", canvas, typeof(RectTransform));
            var popup = MakePopup(menu);
            var pc = Make("PCContainer", popup.Container, typeof(RectTransform));
            Button MenuButton(string name, Transform parent) => Make(name, parent, typeof(Button)).GetComponent<Button>();
            MenuButton("Resume", pc.transform);
            var console = Make("ConsoleContainer", popup.Container, typeof(RectTransform));
            var controller = Add<MenuPopupController>(menu);
            Set(controller, "_PCContainer", pc);
            Set(controller, "_ConsoleContainer", console);
            // BackToLobby and KickUsers are made twice, once in each container; each field takes
            // the copy from its own container.
            Set(controller, "_PCBackToLobby", MenuButton("BackToLobby", pc.transform));
            Set(controller, "_KickUsers", MenuButton("KickUsers", pc.transform));
            Set(controller, "_ConsoleBackToLobby", MenuButton("BackToLobby", console.transform));
            Set(controller, "_KickUsersConsole", MenuButton("KickUsers", console.transform));

            var warning = Make("CreditsWarningPopup", canvas, typeof(RectTransform));
            var credits = Add<CreditsWarningController>(warning);
            Set(credits, "_Popup", MakePopup(warning));
            // The menu controller reaches the credits warning through this field; the warning is a
            // separate popup on the canvas.
            Set(controller, "_CreditsWarningController", credits);
        }

        static void BuildSettings(Transform canvas)
        {
            var settings = Make("SettingsPopup", canvas, typeof(RectTransform));
            var popup = MakePopup(settings);
            // Each control lights up while selected (its light's images are blank placeholders); each
            // toggle shows its off or on image, the fullscreen one its highlight by value too.
            T Control<T>(string name) where T : Selectable
            {
                var go = Make(name, popup.Container, typeof(T));
                Add<SettingsLight>(go);
                return go.GetComponent<T>();
            }
            Toggle MakeToggle(string name)
            {
                var toggle = Control<Toggle>(name);
                // Fullscreen gets SettingsFullscreen in place of SettingsToggle; both receive
                // their images through the same two field names below.
                var images = name == "Fullscreen" ? Add<SettingsFullscreen>(toggle.gameObject) : Add<SettingsToggle>(toggle.gameObject);
                Set(images, "_OffImages", new[] { Make("Off", toggle.transform, typeof(Image)).GetComponent<Image>() });
                Set(images, "_OnImages", new[] { Make("On", toggle.transform, typeof(Image)).GetComponent<Image>() });
                return toggle;
            }
            Slider MakeSlider(string name) => Control<Slider>(name);
            var controller = Add<SettingsController>(settings);
            Set(controller, "_FamilyModeToggle", MakeToggle("FamilyMode"));
            Set(controller, "_LetsPlayModeToggle", MakeToggle("LetsPlayMode"));
            Set(controller, "_SpectatorModeToggle", MakeToggle("SpectatorMode"));
            Set(controller, "_HouseAnswersToggle", MakeToggle("HouseAnswers"));
            Set(controller, "_PasswordToJoinInputField", Control<TMP_InputField>("Password"));
            Set(controller, "_MusicVolumeSlider", MakeSlider("MusicVolume"));
            Set(controller, "_SoundVolumeSlider", MakeSlider("SoundVolume"));
            Set(controller, "_VoiceOverToggle", MakeToggle("VoiceOver"));
            // This is kept in a local because the language warning below holds the same toggle.
            var language = MakeToggle("Language");
            Set(controller, "_LanguageToggle", language);
            Set(controller, "_FullscreenModeToggle", MakeToggle("Fullscreen"));

            // The warning is a popup of its own on the canvas, not inside the settings popup.
            var warning = Make("ChangeLanguageWarning", canvas, typeof(RectTransform));
            var languageWarning = Add<ChangeLanguageWarningController>(warning);
            Set(languageWarning, "_Popup", MakePopup(warning));
            Set(languageWarning, "_LangToggle", language);
            Set(controller, "_LanguageChangeWarningController", languageWarning);
        }
    }
}

/*
 * Tests the settings popup end to end in the booted shared world. Each toggle, slider and password
 * handler is driven the way a scene listener would drive it. The test then checks the value
 * written to SaveManager's stored dictionary and the value applied to GameManager, AudioManager or
 * the screen. The constructor snapshots the stored values and the preferences file, and Dispose
 * puts both back, reapplies them and resets fullscreen, music and spectators, so each test starts
 * from the same saved state. Private fields and handlers are reached by reflection through Host
 * and Kit.Get.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// What a scene file or the event system would reach: private fields and handlers, the popup stack.
static class Host
{
    /// <summary>
    /// Looks up an instance non-public method by name alone, so it reaches private handlers such as
    /// HandleSaveLoaded or LoadInternal. The result comes back as object, which is why the caller
    /// casts LoadInternal's result to IEnumerator.
    /// </summary>
    public static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);

    // A click on a toggle: it flips, and the scene's listener hands its value to the handler.
    public static void Click(Toggle toggle, Action<bool> handler) { toggle.isOn = !toggle.isOn; handler(toggle.isOn); }

    public static void CloseAllPopups()
    {
        // Closes whichever popup is active until none is left, with at most ten closes, so a popup
        // that stays active cannot keep the loop running.
        for (int i = 0; i < 10 && Kit.Get<Popup>(PopupManager.Instance, "_ActivePopup") != null; i++)
            Kit.Get<Popup>(PopupManager.Instance, "_ActivePopup").Close();
        // Runs 0.4 s of frames so the close transitions finish before the next test opens
        // anything.
        EngineHost.RunFor(0.4f);
    }
}

public class SettingsTests : IDisposable
{
    readonly SettingsController _Settings;
    readonly Dictionary<string, object> _Saved;
    /// <summary>
    /// A null _FileText means no preferences file existed before the test, and Dispose then deletes
    /// the file instead of writing text back.
    /// </summary>
    readonly string _File, _FileText;
    /// <summary>
    /// A field initializer runs before the constructor body, so this reads the screen state before
    /// World.Boot is called.
    /// </summary>
    readonly bool _Fullscreen = Screen.fullScreen;

    public SettingsTests()
    {
        World.Boot();
        _Settings = SettingsController.Instance;
        // A new dictionary holds the entries, so handlers writing to Store during the test do not
        // change this snapshot.
        _Saved = new Dictionary<string, object>(Store);
        _File = Application.persistentDataPath + "/Preferences.json";
        _FileText = File.Exists(_File) ? File.ReadAllText(_File) : null;
    }

    public void Dispose()
    {
        Host.CloseAllPopups();
        if (_FileText == null) File.Delete(_File); else File.WriteAllText(_File, _FileText);
        Store.Clear();
        foreach (var pair in _Saved) Store[pair.Key] = pair.Value;
        // Called after the store is refilled, so the controls and managers pick up the restored
        // values, just as a load does.
        Host.Call(_Settings, "HandleSaveLoaded");
        // A test may switch the language to French, and reloading brings the content back in line
        // with the restored language.
        ContentManager.Instance.ReloadContent();
        // Chained assignment: the toggle is set first, then the screen, both to the value captured
        // before the test.
        Screen.fullScreen = Control<Toggle>("FullscreenMode").isOn = _Fullscreen;
        AudioManager.Instance.StopMusic();
        UserManager.Instance.Spectators.Clear();
    }

    /// <summary>
    /// Reads SaveManager's private dictionary on every access, so it is the live store rather than
    /// a copy.
    /// </summary>
    static Dictionary<string, object> Store => Kit.Get<Dictionary<string, object>>(SaveManager.Instance, "_StoredValues");
    /// <summary>
    /// Builds the private field name from the control name plus a suffix chosen by type. For
    /// example, Control&lt;Toggle&gt;("FamilyMode") reads _FamilyModeToggle and
    /// Control&lt;Slider&gt;("MusicVolume") reads _MusicVolumeSlider. Any other type gets no
    /// suffix, so ("LanguageChangeWarningController") reads _LanguageChangeWarningController.
    /// </summary>
    T Control<T>(string name) => Kit.Get<T>(_Settings, "_" + name + (typeof(T) == typeof(Toggle) ? "Toggle" : typeof(T) == typeof(Slider) ? "Slider" : ""));
    /// <summary>
    /// The message of content item BM01, which the tests use to tell which language's content is
    /// loaded.
    /// </summary>
    static string FirstPrompt => ((ContentManager.BlankoMaticContent)ContentManager.Instance.AllContent.Find(c => c.ID == "BM01")).Message;

    [Fact]
    public void EachSettingIsSavedAndApplied()
    {
        var game = GameManager.Instance;
        var audio = AudioManager.Instance;
        audio.PlayMusic("Title");
        foreach (var (name, handler, applied) in new (string, Action<bool>, Func<bool>)[]
        {
            ("FamilyMode", _Settings.SetFamilyModeSetting, () => game.FamilyMode),
            ("LetsPlayMode", _Settings.SetLetsPlayModeSetting, () => game.LetsPlayMode),
            ("SpectatorMode", _Settings.SetSpectatorModeSetting, () => game.SpectatorMode),
            ("HouseAnswers", _Settings.SetHouseAnswerSetting, () => game.HouseAnswers),
            ("VoiceOver", _Settings.SetVoiceOverSetting, () => game.EnableVoiceOver),
            ("FullscreenMode", _Settings.SetFullscreenModeSetting, () => Screen.fullScreen),
        })
        {
            var toggle = Control<Toggle>(name);
            // Click flips the toggle before calling the handler, so each setting ends opposite to
            // where it started.
            Host.Click(toggle, handler);
            // Fullscreen is stored under the engine's own preference key rather than under the
            // setting name.
            var key = name == "FullscreenMode" ? "Screenmanager Is Fullscreen mode" : name;
            // Each toggle is stored as 1 or 0, and the applied value must match the toggle.
            Assert.Equal((toggle.isOn ? 1 : 0, toggle.isOn), ((int)Store[key], applied()));
        }
        // A second run reads the engine's preferences again from the data folder, as the settings do at start.
        typeof(PlayerPrefs).GetField("_Values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // With the cache cleared, this value can only come from the preferences file written by
        // the fullscreen handler above.
        Assert.Equal(Control<Toggle>("FullscreenMode").isOn ? 1 : 0, PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode"));
        var music = Kit.Get<AudioSource>(audio, "_MusicAudioSource");
        // With LetsPlayMode on, the title track is swapped for its (LPM) variant and music must
        // still be playing. The expectation follows the mode's final state.
        Assert.Equal((game.LetsPlayMode ? "Title (LPM)" : "Title", true), (music.clip.name, music.isPlaying));

        _Settings.SetPasswordToJoinSetting("1234");
        // The assignment expression yields 0.8f, so the slider and the handler get the same value.
        _Settings.SetMusicVolumeSetting(Control<Slider>("MusicVolume").value = 0.8f);
        _Settings.SetSoundVolumeSetting(Control<Slider>("SoundVolume").value = 0.4f);
        Assert.Equal(("1234", "1234"), (Store["PasswordToJoin"], game.PasswordToJoin));
        // The store keeps 1 minus the slider value (0.8 gives 1f - 0.8f) while the manager keeps
        // the slider value. Stored numbers come back as double, hence the unbox to double before
        // the float cast.
        Assert.Equal((1f - 0.8f, 1f - 0.4f, 0.8f, 0.4f), ((float)(double)Store["MusicVolume"], (float)(double)Store["SoundVolume"], audio.MusicVolume, audio.SoundVolume));
    }

    [Fact]
    public void SavedValuesRestoreTheControlsAndManagersWithoutWritingBack()
    {
        var game = GameManager.Instance;
        var audio = AudioManager.Instance;
        void Load(string json)
        {
            // Load writes the JSON as the preferences file and runs the private LoadInternal
            // coroutine for 0.1 s. It then requires the file to be unchanged, so loading must not
            // save anything back.
            File.WriteAllText(_File, json);
            SaveManager.Instance.StartCoroutine((IEnumerator)Host.Call(SaveManager.Instance, "LoadInternal"));
            EngineHost.RunFor(0.1f);
            Assert.Equal(json, File.ReadAllText(_File));
        }
        // The Language toggle comes last and is on when French is selected.
        bool[] Toggles() => Array.ConvertAll(new[] { "FamilyMode", "LetsPlayMode", "SpectatorMode", "HouseAnswers", "VoiceOver", "Language" }, n => Control<Toggle>(n).isOn);
        (bool, bool, bool, bool, bool, string, float, float) Game() => (game.FamilyMode, game.LetsPlayMode, game.SpectatorMode, game.HouseAnswers, game.EnableVoiceOver, game.PasswordToJoin, audio.MusicVolume, audio.SoundVolume);

        // A stored MusicVolume of 0.25 shows as 0.75 on the slider and in the manager (1 - 0.25).
        // SoundVolume 0.5 maps to 0.5. CurrentLanguage 1 selects French.
        Load("{\"FamilyMode\":1,\"LetsPlayMode\":1,\"SpectatorMode\":1,\"HouseAnswers\":0,\"VoiceOver\":0,\"CurrentLanguage\":1,\"PasswordToJoin\":\"abc\",\"MusicVolume\":0.25,\"SoundVolume\":0.5}");
        Assert.Equal(new[] { true, true, true, false, false, true }, Toggles());
        Assert.Equal((true, true, true, false, false, "abc", 0.75f, 0.5f), Game());
        Assert.Equal(("abc", 0.75f, 0.5f), (Control<TMPro.TMP_InputField>("PasswordToJoinInputField").text, Control<Slider>("MusicVolume").value, Control<Slider>("SoundVolume").value));
        Assert.Equal(GameManager.LanguageSettings.French, game.CurrentLanguage);
        Assert.StartsWith("Je n'apporterais", FirstPrompt);

        // With an empty object every setting falls back to its default. Family, let's-play and
        // spectator modes are off, house answers and voice-over are on, the password is empty,
        // music is 1 - 0.33 and sound is 1, in English.
        Load("{}");
        Assert.Equal(new[] { false, false, false, true, true, false }, Toggles());
        Assert.Equal((false, false, false, true, true, "", 1f - 0.33f, 1f), Game());
        Assert.Equal(GameManager.LanguageSettings.English, game.CurrentLanguage);
    }

    [Fact]
    public void TheLanguageWarningAppliesOnYesAndPutsTheToggleBackOnNo()
    {
        var toggle = Control<Toggle>("Language");
        var warning = Control<ChangeLanguageWarningController>("LanguageChangeWarningController");
        _Settings.OpenPopup(null);
        // Waits for the popup to open before clicking inside it.
        EngineHost.RunFor(0.4f);
        Assert.False(toggle.isOn);

        // Clicking the language toggle opens the warning popup instead of applying the language
        // straight away.
        Host.Click(toggle, _Settings.SetLanguageSetting);
        EngineHost.RunFor(0.4f);
        Assert.True(Kit.Get<Popup>(warning, "_Popup").HasFocus);
        // No must turn the toggle back off and leave the language English.
        warning.HandleNoClick();
        Assert.Equal((false, GameManager.LanguageSettings.English), (toggle.isOn, GameManager.Instance.CurrentLanguage));
        // Lets the warning close before the second click reopens it.
        EngineHost.RunFor(0.4f);

        Host.Click(toggle, _Settings.SetLanguageSetting);
        EngineHost.RunFor(0.4f);
        warning.HandleYesClick();
        // Yes keeps the toggle on, stores 1 and switches to French. FirstPrompt then shows that
        // the French content was loaded.
        Assert.Equal((true, 1, GameManager.LanguageSettings.French), (toggle.isOn, SaveManager.Instance.GetInt("CurrentLanguage"), GameManager.Instance.CurrentLanguage));
        Assert.StartsWith("Je n'apporterais", FirstPrompt);
    }

    /// <summary>
    /// Runs once with spectator mode off and once with it on.
    /// </summary>
    [Theory, InlineData(false), InlineData(true)]
    public void ClosingSavesDropsSpectatorsWhenTheModeIsOffAndFocusesTheMenu(bool spectatorMode)
    {
        var menu = MenuPopupController.Instance;
        menu.OpenPopup();
        EngineHost.RunFor(0.4f);
        menu.OnSettingsPressed();
        EngineHost.RunFor(0.4f);
        Assert.True(_Settings.GetComponent<Popup>().HasFocus);
        _Settings.SetSpectatorModeSetting(Control<Toggle>("SpectatorMode").isOn = spectatorMode);
        // One spectator is added and the file deleted, so the file read after closing can only
        // have been written by the close.
        UserManager.Instance.Spectators.Add(new UserManager.Spectator { SocketID = "spectator" });
        File.Delete(_File);

        _Settings.GetComponent<Popup>().Close();
        // Focus returns to the menu's NavigationHelper, and spectators are dropped, at the moment
        // of Close, before any frame runs.
        Assert.Same(menu.GetComponent<NavigationHelper>(), NavigationHelper.CurrentHelper);
        Assert.Equal(spectatorMode ? 1 : 0, UserManager.Instance.Spectators.Count);
        EngineHost.RunFor(0.4f);
        // The saved file appears only after frames run, and it records the mode set above.
        Assert.Equal(spectatorMode ? 1 : 0, (int)JsonNode.Parse(File.ReadAllText(_File))["SpectatorMode"]);
        Assert.True(menu.IsOpen);
    }

    [Fact]
    public void LightsAndToggleImagesFollowSelectionAndValue()
    {
        var (family, fullscreen) = (Control<Toggle>("FamilyMode"), Control<Toggle>("FullscreenMode"));
        var (light, toggle, lit) = (family.GetComponent<SettingsLight>(), family.GetComponent<SettingsToggle>(), fullscreen.GetComponent<SettingsFullscreen>());
        var images = new Dictionary<string, Image>
        {
            ["Off"] = Kit.Get<Image>(light, "_OffImage"), ["On"] = Kit.Get<Image>(light, "_OnImage"),
            ["ToggleOff"] = Kit.Get<Image[]>(toggle, "_OffImages").Single(), ["ToggleOn"] = Kit.Get<Image[]>(toggle, "_OnImages").Single(),
            ["OnOff"] = Kit.Get<Image>(lit, "_OnOffImage"), ["OnOn"] = Kit.Get<Image>(lit, "_OnOnImage"),
        };
        // Lists the keys of the active images in the dictionary's insertion order.
        string Shown() => string.Join(" ", images.Where(i => i.Value.gameObject.activeSelf).Select(i => i.Key));
        family.isOn = fullscreen.isOn = false;
        _Settings.OpenPopup(null);
        EngineHost.RunFor(0.4f);
        // With both toggles off and FamilyMode unselected, the light shows Off and the fullscreen
        // On images are hidden.
        Assert.Equal("Off ToggleOff", Shown());

        family.Select();
        family.isOn = true;
        Assert.Equal("On ToggleOn", Shown());
        fullscreen.Select();
        // Selecting fullscreen turns the family light Off while its toggle image keeps following
        // its value. The fullscreen OnOff image now shows its off value.
        Assert.Equal("Off ToggleOn OnOff", Shown());
        fullscreen.isOn = true;
        Assert.Equal("Off ToggleOn OnOn", Shown());
        family.Select();
        // Reselecting family lights it again and hides both fullscreen On images.
        Assert.Equal("On ToggleOn", Shown());

        _Settings.GetComponent<Popup>().Close();
        EngineHost.RunFor(0.4f);
        // After closing, the light goes Off and only the value image stays.
        Assert.Equal("Off ToggleOn", Shown());
    }
}

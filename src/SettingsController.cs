/*
 * Keeps the game's settings in step across three places: SaveManager's save data, the live values
 * on GameManager and AudioManager, and this popup's controls. HandleSaveLoaded reads each value
 * from the save, assigns it to its manager and then shows it on its control. It runs once in Init
 * and again each time SaveManager raises OnSaveLoaded. The public Set* methods go the other way,
 * but only after Init has turned on _SaveOnValueChanges. Closing the popup calls SaveManager.Save,
 * clears spectators when spectator mode is off and hands selection back to the menu.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SettingsController : Singleton<SettingsController>
{
    /// <summary>
    /// Raised only for a Lets Play change that was saved, and after GameManager already holds the
    /// new value, so handlers can read it there.
    /// </summary>
    public event BasicDelegate OnLetsPlayModeChanged;
    /// <summary>
    /// Shared gate for every Set* method. It stays false until Init has filled the controls from
    /// the save the first time, so a handler that runs during that fill returns without writing
    /// anything.
    /// </summary>
    private bool _SaveOnValueChanges;
    [Header("Settings Components"), SerializeField]
    private Toggle _FamilyModeToggle;
    [SerializeField]
    private Toggle _LetsPlayModeToggle;
    [SerializeField]
    private Toggle _SpectatorModeToggle;
    [SerializeField]
    private Toggle _HouseAnswersToggle;
    [SerializeField]
    private TMPro.TMP_InputField _PasswordToJoinInputField;
    [SerializeField]
    private Slider _MusicVolumeSlider;
    [SerializeField]
    private Slider _SoundVolumeSlider;
    [SerializeField]
    private Toggle _VoiceOverToggle;
    [SerializeField]
    private Toggle _LanguageToggle;
    [SerializeField]
    private Toggle _FullscreenModeToggle;
    [SerializeField]
    private ChangeLanguageWarningController _LanguageChangeWarningController;
    [Header("Console Conversion Components"), SerializeField]
    private GameObject _FullscreenContainer;
    [SerializeField]
    private GameObject _TopContainer;
    [SerializeField]
    private Image _SkullImage;
    /// <summary>
    /// The Popup on this same GameObject; its PopupWillClose event is what triggers the save.
    /// </summary>
    private Popup _Popup;
    protected override void Init()
    {
        base.Init();
        this._Popup = base.GetComponent<Popup>();
        this._Popup.PopupWillClose += this.HandlePopupWillClose;
        // Runs before the gate opens and before subscribing, so the first fill cannot write back
        // to the save or open the language warning.
        this.HandleSaveLoaded();
        this._SaveOnValueChanges = true;
        Singleton<SaveManager>.Instance.OnSaveLoaded += this.HandleSaveLoaded;
        // The listed platforms, the Windows editor among them, lose the fullscreen option. Its
        // container is hidden, and the top container and skull image move to fixed local
        // positions. Every other platform keeps the toggle.
        switch (Application.platform)
        {
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.PS4:
            case RuntimePlatform.XboxOne:
            case RuntimePlatform.WiiU:
            case RuntimePlatform.tvOS:
            case RuntimePlatform.Switch:
                this._FullscreenContainer.SetActive(false);
                this._TopContainer.transform.localPosition = new Vector3(0f, this._TopContainer.transform.localPosition.y, this._TopContainer.transform.localPosition.z);
                this._SkullImage.transform.localPosition = new Vector3(-341f, 33f, 0f);
                break;
            default:
                // Read straight from PlayerPrefs, not through SaveManager. A missing key reads as
                // 0, so the toggle stays off unless 1 was stored.
                this._FullscreenModeToggle.isOn = PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode") == 1;
                break;
        }
    }
    protected override void OnWillBeDestroyed()
    {
        base.OnWillBeDestroyed();
        // Both unsubscriptions are guarded: _Popup is still null if Init never ran, and
        // SaveManager is only touched when it reports Initialized.
        if (this._Popup != null)
        {
            this._Popup.PopupWillClose -= this.HandlePopupWillClose;
        }
        if (Singleton<SaveManager>.Initialized)
        {
            Singleton<SaveManager>.Instance.OnSaveLoaded -= this.HandleSaveLoaded;
        }
    }
    public void OpenPopup(NavigationHelper prevNav)
    {
        this._Popup.Open(prevNav);
    }
    /// <summary>
    /// Every Set* method follows this pattern. It does nothing while the gate is closed; otherwise
    /// it stores a bool as 1 or 0 under a fixed key and assigns the same value to the matching
    /// manager property.
    /// </summary>
    public void SetFamilyModeSetting(bool enabled)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetInt("FamilyMode", enabled ? 1 : 0);
            Singleton<GameManager>.Instance.FamilyMode = enabled;
        }
    }
    public void SetLetsPlayModeSetting(bool enabled)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetInt("LetsPlayMode", enabled ? 1 : 0);
            Singleton<GameManager>.Instance.LetsPlayMode = enabled;
            if (this.OnLetsPlayModeChanged != null)
            {
                this.OnLetsPlayModeChanged();
            }
        }
    }
    public void SetSpectatorModeSetting(bool enabled)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetInt("SpectatorMode", enabled ? 1 : 0);
            Singleton<GameManager>.Instance.SpectatorMode = enabled;
        }
    }
    public void SetHouseAnswerSetting(bool enabled)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetInt("HouseAnswers", enabled ? 1 : 0);
            Singleton<GameManager>.Instance.HouseAnswers = enabled;
        }
    }
    public void SetPasswordToJoinSetting(string value)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetString("PasswordToJoin", value);
            Singleton<GameManager>.Instance.PasswordToJoin = value;
        }
    }
    public void SetMusicVolumeSetting(float newValue)
    {
        if (this._SaveOnValueChanges)
        {
            // The save holds the inverse of the slider. A slider at 0.8 stores 0.2, and
            // HandleSaveLoaded turns that back into 1 - 0.2 = 0.8, so both sides must change
            // together.
            Singleton<SaveManager>.Instance.SetFloat("MusicVolume", 1f - newValue);
            Singleton<AudioManager>.Instance.MusicVolume = newValue;
        }
    }
    public void SetSoundVolumeSetting(float newValue)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetFloat("SoundVolume", 1f - newValue);
            Singleton<AudioManager>.Instance.SoundVolume = newValue;
        }
    }
    public void SetVoiceOverSetting(bool enabled)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetInt("VoiceOver", enabled ? 1 : 0);
            Singleton<GameManager>.Instance.EnableVoiceOver = enabled;
        }
    }
    public void SetLanguageSetting(bool french)
    {
        if (this._SaveOnValueChanges)
        {
            // Language is not applied here; the warning dialog receives the requested value and
            // the toggle's value before the click (the toggle already shows the new one) and decides.
            this._LanguageChangeWarningController.Open(base.GetComponent<NavigationHelper>(), french, !french);
        }
    }
    public void SetFullscreenModeSetting(bool enabled)
    {
        if (this._SaveOnValueChanges)
        {
            Singleton<SaveManager>.Instance.SetInt("Screenmanager Is Fullscreen mode", enabled ? 1 : 0);
            Screen.fullScreen = enabled;
        }
    }
    /// <summary>
    /// Each value goes from the save into its manager first, and the control is then set from the
    /// manager. Boolean keys are compared with 1, so any other stored value counts as off.
    /// </summary>
    private void HandleSaveLoaded()
    {
        Singleton<GameManager>.Instance.FamilyMode = (Singleton<SaveManager>.Instance.GetInt("FamilyMode") == 1);
        this._FamilyModeToggle.isOn = Singleton<GameManager>.Instance.FamilyMode;
        Singleton<GameManager>.Instance.LetsPlayMode = (Singleton<SaveManager>.Instance.GetInt("LetsPlayMode") == 1);
        this._LetsPlayModeToggle.isOn = Singleton<GameManager>.Instance.LetsPlayMode;
        Singleton<GameManager>.Instance.SpectatorMode = (Singleton<SaveManager>.Instance.GetInt("SpectatorMode") == 1);
        this._SpectatorModeToggle.isOn = Singleton<GameManager>.Instance.SpectatorMode;
        // House answers default to on when the key was never saved.
        if (Singleton<SaveManager>.Instance.HasKey("HouseAnswers"))
        {
            Singleton<GameManager>.Instance.HouseAnswers = (Singleton<SaveManager>.Instance.GetInt("HouseAnswers") == 1);
        }
        else
        {
            Singleton<GameManager>.Instance.HouseAnswers = true;
        }
        this._HouseAnswersToggle.isOn = Singleton<GameManager>.Instance.HouseAnswers;
        Singleton<GameManager>.Instance.PasswordToJoin = Singleton<SaveManager>.Instance.GetString("PasswordToJoin");
        this._PasswordToJoinInputField.text = Singleton<GameManager>.Instance.PasswordToJoin;
        // Defaults are kept in the stored, inverted form. With no music key, music volume is 1 -
        // 0.33 = 0.67; with no sound key, sound volume is 1 - 0 = 1.
        float storedMusicVolume = 0.33f;
        if (Singleton<SaveManager>.Instance.HasKey("MusicVolume"))
        {
            storedMusicVolume = Singleton<SaveManager>.Instance.GetFloat("MusicVolume");
        }
        Singleton<AudioManager>.Instance.MusicVolume = 1f - storedMusicVolume;
        this._MusicVolumeSlider.value = Singleton<AudioManager>.Instance.MusicVolume;
        float storedSoundVolume = 0f;
        if (Singleton<SaveManager>.Instance.HasKey("SoundVolume"))
        {
            storedSoundVolume = Singleton<SaveManager>.Instance.GetFloat("SoundVolume");
        }
        Singleton<AudioManager>.Instance.SoundVolume = 1f - storedSoundVolume;
        this._SoundVolumeSlider.value = Singleton<AudioManager>.Instance.SoundVolume;
        if (!Singleton<SaveManager>.Instance.HasKey("VoiceOver"))
        {
            Singleton<GameManager>.Instance.EnableVoiceOver = true;
        }
        else
        {
            Singleton<GameManager>.Instance.EnableVoiceOver = (Singleton<SaveManager>.Instance.GetInt("VoiceOver") == 1);
        }
        // With no saved language, English is used, the toggle is off and content is not reloaded.
        // Otherwise a stored 1 selects French, and ContentManager reloads.
        if (!Singleton<SaveManager>.Instance.HasKey("CurrentLanguage"))
        {
            Singleton<GameManager>.Instance.SetCurrentLangage(GameManager.LanguageSettings.English);
            this._LanguageToggle.isOn = false;
        }
        else
        {
            bool french = Singleton<SaveManager>.Instance.GetInt("CurrentLanguage") == 1;
            Singleton<GameManager>.Instance.SetCurrentLangage(french ? GameManager.LanguageSettings.French : GameManager.LanguageSettings.English);
            this._LanguageToggle.isOn = french;
            Singleton<ContentManager>.Instance.ReloadContent();
        }
        this._VoiceOverToggle.isOn = Singleton<GameManager>.Instance.EnableVoiceOver;
    }
    /// <summary>
    /// Set* methods only hand values to SaveManager; Save is called here on every close. Selection
    /// then returns to the menu popup's NavigationHelper.
    /// </summary>
    private void HandlePopupWillClose(Popup popup)
    {
        Singleton<SaveManager>.Instance.Save();
        if (!Singleton<GameManager>.Instance.SpectatorMode)
        {
            Singleton<UserManager>.Instance.ClearSpectators();
        }
        Singleton<MenuPopupController>.Instance.GetComponent<NavigationHelper>().Select();
    }
    public delegate void BasicDelegate();
}

/*
 * Confirms a language switch from a popup: Open records which language the toggle asked for and
 * the toggle's former value, then Yes saves, applies and reloads content in that language while No
 * puts the toggle back. Open must run before either handler, since both rely on the fields it
 * sets.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChangeLanguageWarningController : MonoBehaviour {
    private const string FRENCH_TEXT = "Cela va changer la langue du contenu du jeu et de la voix, mais rien d'autre.";
    private const string ENGLISH_TEXT = "Esto cambiará el idioma del contenido del juego y la voz en off, pero nada más.";

    [SerializeField] private Popup _Popup;
    [SerializeField] private TextMeshProUGUI _BodyText;
    [SerializeField] private Toggle _LangToggle;

    private bool _PrevValue;
    private bool _LanguageChangeIsFrench;

    public void Open(NavigationHelper previousNavigation, bool french, bool prevValue)
    {
		_BodyText.text = french ? FRENCH_TEXT : ENGLISH_TEXT;
        _LanguageChangeIsFrench = french;
        _PrevValue = prevValue;
		_Popup.Open(previousNavigation);
	}

    public void HandleYesClick()
    {
		_Popup.Close();
        // Saved as 1 for French and 0 otherwise, matching the enum chosen on the next call.
        SaveManager.Instance.SetInt("CurrentLanguage", _LanguageChangeIsFrench ? 1 : 0);
        GameManager.Instance.SetCurrentLangage(_LanguageChangeIsFrench ? GameManager.LanguageSettings.French : GameManager.LanguageSettings.English);
		ContentManager.Instance.ReloadContent();
	}

	public void HandleNoClick()
	{
		_Popup.Close();
        _LangToggle.isOn = _PrevValue;
	}
}

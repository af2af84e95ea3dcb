/*
 * Adds a selection highlight to SettingsToggle that matches the toggle's state. HandleValueChanged
 * chooses the on or off variant of the highlight, OnSelect shows the chosen one, and OnDeselect
 * hides both.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsFullscreen : SettingsToggle, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
    [SerializeField]
    private Image _OnOffImage;
    [SerializeField]
    private Image _OnOnImage;
    private Image _CurrentOnImage;
    private bool _IsSelected;
    public void OnSelect(BaseEventData eventData)
    {
        this._IsSelected = true;
        this._CurrentOnImage.gameObject.SetActive(true);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        this._IsSelected = false;
        this._OnOffImage.gameObject.SetActive(false);
        this._OnOnImage.gameObject.SetActive(false);
    }
    protected override void HandleValueChanged(bool newValue)
    {
        base.HandleValueChanged(newValue);
        // Both images are hidden first and OnSelect is re-run, so a toggle that is selected swaps
        // highlights at once. Base Start calls this with the initial value.
        this._CurrentOnImage = (newValue ? this._OnOnImage : this._OnOffImage);
        this._OnOffImage.gameObject.SetActive(false);
        this._OnOnImage.gameObject.SetActive(false);
        if (this._IsSelected)
        {
            this.OnSelect(null);
        }
    }
}

/*
 * Swaps between an off image and an on image as the element loses or gains UI selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SettingsLight : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
    private void Awake()
    {
        // Starts in the deselected look until the event system selects it.
        this.OnDeselect(null);
    }
    public void OnSelect(BaseEventData eventData)
    {
        this._OffImage.gameObject.SetActive(false);
        this._OnImage.gameObject.SetActive(true);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        this._OffImage.gameObject.SetActive(true);
        this._OnImage.gameObject.SetActive(false);
    }
    [SerializeField]
    private Image _OffImage;
    [SerializeField]
    private Image _OnImage;
}

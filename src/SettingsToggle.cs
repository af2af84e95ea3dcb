using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one image set when the Toggle is on and another when it is off.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class SettingsToggle : MonoBehaviour
{
    private void Start()
    {
        this._Toggle = base.GetComponent<Toggle>();
        this._Toggle.onValueChanged.AddListener(this.HandleValueChanged);
        // Syncs images to the initial state, since onValueChanged only fires on changes.
        this.HandleValueChanged(this._Toggle.isOn);
    }
    private void OnDestroy()
    {
        // A new delegate for the same method and target still matches the listener added in Start.
        // Destroyed before Start ever ran, the toggle was never fetched.
        if (this._Toggle != null)
        {
            this._Toggle.onValueChanged.RemoveListener(this.HandleValueChanged);
        }
    }
    protected virtual void HandleValueChanged(bool newValue)
    {
        for (int i = 0; i < this._OffImages.Length; i++)
        {
            this._OffImages[i].gameObject.SetActive(!newValue);
        }
        for (int j = 0; j < this._OnImages.Length; j++)
        {
            this._OnImages[j].gameObject.SetActive(newValue);
        }
    }
    private Toggle _Toggle;
    [SerializeField]
    private Image[] _OffImages;
    [SerializeField]
    private Image[] _OnImages;
}

/*
 * Drives a yes/no popup on the same object. No saves the new-player flag as 1, Yes sets
 * GameManager.NewPlayer for this session, and both close the popup.
 */
using UnityEngine;

public class AreYouNewController : MonoBehaviour
{
    private Popup _Popup;
    public bool IsOpen => _Popup.IsOpen;
    private void Awake()
    {
        _Popup = GetComponent<Popup>();
    }

    public void OpenPopup(NavigationHelper prevNav)
    {
        _Popup.Open(prevNav);
    }

    public void HandleNoClick()
    {
        SaveManager.Instance.SetInt(GameConstants.NewPlayer, 1);
        SaveManager.Instance.Save();
        _Popup.Close();
    }
    public void HandleYesClick()
    {
        GameManager.Instance.NewPlayer = true;
        _Popup.Close();
       
    }
}

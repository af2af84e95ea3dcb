using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays Sprites as a looping frame animation on the Image on the same object, at FPS frames per
/// second.
/// </summary>
public class UIImageAnimator : MonoBehaviour
{

    public Sprite[] Sprites;
    public float FPS = 29.97f;

    private Image _Image;
    private int _FrameCounter;
    private float _Timer;

    // Use this for initialization
    private void Start () {
        _Image = GetComponent<Image>();
        _Timer = 0;
        _FrameCounter = 0;
    }

    // Update is called once per frame
    private void Update () {

        // At most one frame advances per Update, and the remainder stays in _Timer. At 29.97 FPS
        // each frame lasts about 0.0334 s.
        if (_Timer >= 1f/FPS)
        {
            // The modulo wraps to frame 0; Sprites must not be empty.
            _FrameCounter = (_FrameCounter + 1) % Sprites.Length;
            _Timer -= 1f/FPS;
        }

        _Image.sprite = Sprites[_FrameCounter];

        // Time is added after the check, so a frame change shows on the Update after the threshold
        // is passed.
        _Timer += Time.deltaTime;
	}
}

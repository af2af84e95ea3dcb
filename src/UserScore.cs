/*
 * Shows one user's ticket on the score board. SetUser binds the user and shows their name and
 * score, SetIndex tilts the ticket by position, and ShowUser and HideUser animate or zero its
 * scale. RefreshScore flashes the new score red or green against the last value shown. Disconnect
 * state from SetDisconnected is applied in Update, which swaps the score text for the disconnected
 * background.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UserScore : MonoBehaviour
{
    public UserManager.User User { get; private set; }

    public TextMeshProUGUI NameText;

    public TextMeshProUGUI ScoreText;

    public Animation AnswerIconAnim;

    public GameObject AnswerIcon;

    public GameObject HouseIcon;

    public GameObject DecoyIcon;

    public TextMeshProUGUI AnswerValueText;

    public TextMeshProUGUI DecoyValueText;

    public TextMeshProUGUI HouseValueText;

    public Sprite ConnectedSprite;

    public Sprite DisconnectedSprite;

    public Image TicketBG;

    /// <summary>
    /// The last score drawn, which RefreshScore uses to tell a gain from a loss.
    /// </summary>
    private int _VisibleScore;
    /// <summary>
    /// The last requested visibility, which SetDisconnected restores when the user reconnects.
    /// </summary>
    private bool _VisibleState;
    private bool _Disconnected;

    private static float[] USER_ROTATIONS = { 3, -3, 8, -6, 4, -4 };

    public void SetUser(UserManager.User user)
    {
        User = user;
        _VisibleScore = User.Score;
        NameText.text = user.Name;
        ScoreText.text = User.Score.ToString();
    }

    public void SetIndex(int index)
    {
        // Indices 6 and up keep the current rotation, and the index must not be negative.
        if (index < USER_ROTATIONS.Length)
        {
            transform.localRotation = Quaternion.Euler(0, 0, USER_ROTATIONS[index]);
        }
    }

    public void SetDisconnected(bool state)
    {
        _Disconnected = state;

        if (!_Disconnected)
        {
            if (_VisibleState)
            {
                StartCoroutine(ShowUser());
            }
            else
            {
                HideUser();
            }
        }
        else
        {
            // A disconnected ticket is forced to full size, so it stays visible even while hidden.
            transform.localScale = Vector2.one;
        }
    }

    public void HideUser(bool forceHide = false)
    {
        _VisibleState = false;

        // Hiding is skipped for a disconnected user unless forced. _VisibleState still becomes
        // false, though, so the ticket is hidden on reconnect.
        if (User.CurrentState == UserManager.User.State.Disconnected && !forceHide)
        {
            return;
        }

        transform.localScale = Vector3.zero;
    }

    public IEnumerator ShowUser()
    {
        _VisibleState = true;

        // LocalAxisAdd spins a full turn on top of the SetIndex tilt and ends at the same angle.
        // The scale overshoots to 1.15 and settles at 1, taking one second in all.
        transform.DORotate(new Vector3(0, 0, 360), 0.75f, RotateMode.LocalAxisAdd);
        transform.DOScale(new Vector3(1.15f, 1.15f, 1.15f), 0.65f);

        yield return Yielders.Seconds(0.65f);

        transform.DOScale(Vector3.one, 0.35f);

        yield return Yielders.Seconds(0.35f);
    }

    public IEnumerator RefreshScore(string audioToPlay)
    {
        ScoreText.text = User.Score.ToString();

        // An equal score counts as a gain: a shown 10 that becomes 7 flashes red, while 10 to 10
        // or 12 flashes green. The colour returns to black after 0.25 s while the 0.5 s punch is
        // still running.
        if (_VisibleScore > User.Score)
        {
            ScoreText.color = Color.red;
        }
        else
        {
            ScoreText.color = Color.green;
        }

        AudioManager.Instance.PlaySound(audioToPlay);

        _VisibleScore = User.Score;

        ScoreText.transform.DOPunchScale(new Vector3(1.15f, 1.15f, 1.15f), 0.5f);

        yield return Yielders.Seconds(0.25f);

        _VisibleState = true;

        ScoreText.color = Color.black;
    }

    public void PlayAnswerAnim(int value)
    {
        AnswerIcon.SetActive(true);
        HouseIcon.SetActive(false);
        DecoyIcon.SetActive(false);

        // Answer values get a plus sign, so 5 shows as +5; house and decoy values below are shown
        // bare.
        AnswerValueText.text = "+" + value;
        // StopAll stops any other clip on this Animation first, so only one icon animation plays
        // at a time.
        AnswerIconAnim.Play("IconAnswerAnim", PlayMode.StopAll);
    }

    public void PlayHouseAnim(int value)
    {
        AnswerIcon.SetActive(false);
        HouseIcon.SetActive(true);
        DecoyIcon.SetActive(false);

        HouseValueText.text = value.ToString();
        AnswerIconAnim.Play("IconHouseAnim", PlayMode.StopAll);
    }

    public void PlayDecoyAnim(int value)
    {
        AnswerIcon.SetActive(false);
        HouseIcon.SetActive(false);
        DecoyIcon.SetActive(true);

        DecoyValueText.text = value.ToString();
        AnswerIconAnim.Play("IconDecoyAnim", PlayMode.StopAll);
    }

    void Update()
    {
        // Each branch runs only when the display and the state disagree, so the swap happens once
        // per change rather than every frame.
        if (_Disconnected && ScoreText.IsActive())
        {
            ScoreText.gameObject.SetActive(false);
            TicketBG.sprite = DisconnectedSprite;
            return;
        }

        if (!_Disconnected && !ScoreText.IsActive())
        {
            ScoreText.gameObject.SetActive(true);
            TicketBG.sprite = ConnectedSprite;
        }
    }
}

/*
 * One answer that can be voted on. SetData stores the answer and shows its text, SetSelected tints
 * the background, and a click passes this entry to listeners.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WiiUVotingAnswer : MonoBehaviour {
    public delegate void VotingAnswerDelegate(WiiUVotingAnswer votingAnswer);
    public event VotingAnswerDelegate OnAnswerClicked;

    [SerializeField]
    private Image _BackgroundImage;
    [SerializeField]
    private TextMeshProUGUI _AnswerText;

    public GameController.Answer VotingAnswer { get; private set; }
    public bool IsSelected { get; private set; }

    public void SetData(GameController.Answer votingAnswer) {
        VotingAnswer = votingAnswer;

        _AnswerText.text = votingAnswer.Value;
    }
    public void SetSelected(bool isSelected) {
        IsSelected = isSelected;

        // A selected entry gets the lighter tint and an unselected one the darker purple.
        _BackgroundImage.color = (IsSelected) ? new Color(0.475f, 0.459f, 0.749f) : new Color(0.388f, 0.235f, 0.553f);
    }

    /// <summary>
    /// Passes itself, so one listener can tell which answer was clicked.
    /// </summary>
    public void HandleClick() {
        if(OnAnswerClicked != null)
            OnAnswerClicked(this);
    }
}

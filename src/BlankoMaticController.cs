/*
 * Runs the fill-in-the-blank game on top of the shared state machine, adding card animations and
 * sounds to each state. Introduction picks one random BlankoMatic content entry, which later
 * states use for the house answers and the prompt. The reveal states step through the answers,
 * showing each on InputCard before resolving it. The shared MoveToPosition routine moves
 * PromptCard and InputCard vertically in equal tweened steps.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlankoMaticController : BasicGameController
{
	private const float DELTA_MOVEMENT = 150f;

	public TextMeshProUGUI PromptText;

	public TextMeshProUGUI InputText;

	public RectTransform PromptCard;
	public RectTransform InputCard;

	public AudioClip CalculatingClip;

	public AudioClip PromptClip;

	public AudioClip FirstAnswerClip;

	public AudioClip PaperDownPaperUpClip;

	public AudioClip PaperDownClip;

	private ContentManager.BlankoMaticContent _ActiveContent;

	protected override string TaskDescriptionText => "¡Rellena el espacio en blanco!";

	protected override IEnumerator StartState(State state)
	{
		yield return base.StartState(state);
		switch (state)
		{
		case State.Introduction:
            RichPresenceManager.SetRichPresence("UYW_RP_BlankOMatic");
            // Content is picked once here and kept for the rest of the game.
            _ActiveContent = Singleton<ContentManager>.Instance.FindRandomContent(ContentManager.GameType.BlankoMatic) as ContentManager.BlankoMaticContent;
			// Waits until the loading screen is gone before revealing the prompt.
			while (Singleton<LoadingScreen>.Instance.IsShowing)
			{
				yield return null;
			}
			ChangeState(State.RevealPrompt);
			break;
		case State.RevealPrompt:
		{
			if (Singleton<GameManager>.Instance.FamilyMode)
			{
				SetHouseAnswers(_ActiveContent.FamilyModeHouseAnswers);
			}
			else
			{
				SetHouseAnswers(_ActiveContent.HouseAnswers);
			}
			Singleton<AudioManager>.Instance.PlaySound(PromptClip, 1f);
			PromptText.text = _ActiveContent.Message;
			// Slides the prompt card to y = 100 in three equal steps.
			yield return MoveToPosition(PromptCard, 3, 100f);
			ChangeState(State.InputCheck);
			break;
		}
		case State.WaitForInput:
			Singleton<AudioManager>.Instance.PlaySound(FirstAnswerClip, 1f);
			// Shows the instruction at y = -83, below the default message height of 90, with no
			// hold time.
			yield return ShowMessage("¡RELLENA EL ESPACIO EN BLANCO!", 0f, -83f);
			break;
		case State.RevealAnswers:
		{
			Singleton<AudioManager>.Instance.PlayMusic("BM_Theme", 1f, true);
			Singleton<AudioManager>.Instance.PlaySound(CalculatingClip, 1f);
			Singleton<AudioManager>.Instance.PlaySound(PaperDownClip, 1f);
			yield return HideMessage();
			// Lifts the prompt card to y = 280 in two steps, which frees space for the answer
			// card.
			yield return MoveToPosition(PromptCard, 2, 280f);
			yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("12.X", Singleton<GameManager>.Instance.GetAnswerRevealClips());
			int currentIndex = 0;
			// Copies the current round's answers into an array. Each answer is shown for 4 seconds
			// and resolved before the card hides again.
			Answer[] inputArray = _UserInput[_CurrentRound].ToArray();
			foreach (Answer answer in inputArray)
			{
				if (currentIndex == 0)
				{
					Singleton<AudioManager>.Instance.PlaySound(FirstAnswerClip, 1f);
				}
				yield return ShowMessage(answer.Value, 4f);
				yield return ResolveInput(answer.User.ID);
				// The last answer plays only the paper-down sound; every earlier answer plays the
				// down-and-up sound.
				if (currentIndex + 1 == inputArray.Length)
				{
					Singleton<AudioManager>.Instance.PlaySound(PaperDownClip, 1f);
				}
				else
				{
					Singleton<AudioManager>.Instance.PlaySound(PaperDownPaperUpClip, 1f);
				}
				yield return HideMessage();
				currentIndex++;
			}
			ChangeState(State.VotingCheck);
			break;
		}
		case State.RevealResults:
		{
			// Answers come in the order returned by CalculateVoteOrderedInput, and each is
			// resolved with ResolveVote after a 1-second hold.
			List<Answer> orderedAnswers = CalculateVoteOrderedInput();
			yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("36.X", Singleton<GameManager>.Instance.GetVoteRevealVO());
			int currentIndex = 0;
			foreach (Answer answer in orderedAnswers)
			{
				if (currentIndex == 0)
				{
					Singleton<AudioManager>.Instance.PlaySound(FirstAnswerClip, 1f);
				}
				yield return ShowMessage(answer.Value, 1f);
				yield return ResolveVote(answer.User.ID);
				if (currentIndex + 1 == orderedAnswers.Count)
				{
					Singleton<AudioManager>.Instance.PlaySound(PaperDownClip, 1f);
				}
				else
				{
					Singleton<AudioManager>.Instance.PlaySound(PaperDownPaperUpClip, 1f);
				}
				yield return HideMessage();
				currentIndex++;
			}
			ChangeState(State.PostResults);
			break;
		}
		case State.PostResults:
			break;
		case State.EndOfGame:
			break;
		}
	}

	private IEnumerator MoveToPosition(RectTransform rectTransform, int numberOfMoves, float finalPosition)
	{
		// Splits the remaining distance into equal steps. Each step starts from the card's current
		// y, which matches the previous step's target once that tween completes. From y = -420 to
		// 100 in 3 steps, each step moves 520 / 3 ≈ 173.3.
		float deltaPosition = finalPosition - rectTransform.anchoredPosition.y;
		for (int i = 0; i < numberOfMoves; i++)
		{
			float ptY = rectTransform.anchoredPosition.y + (deltaPosition / numberOfMoves);
			// With SetSpeedBased, 450 is a speed in units per second rather than a duration. A
			// 0.2-second pause follows each step.
			yield return rectTransform.DOAnchorPosY(ptY, 450f).SetSpeedBased(true).SetEase(Ease.Linear)
				.WaitForCompletion();
            yield return Yielders.Seconds(0.2f);
        }
	}

	/// <summary>
	/// Sets the answer text, slides InputCard to finalPosition in one step, then holds for
	/// waitDuration seconds.
	/// </summary>
	private IEnumerator ShowMessage(string answerText, float waitDuration, float finalPosition = 90f)
	{
		InputText.text = answerText;
		yield return MoveToPosition(InputCard, 1, finalPosition);
		yield return Yielders.Seconds(waitDuration);
	}

    private IEnumerator HideMessage()
    {
        // Moves InputCard down to y = -420.
        yield return MoveToPosition(InputCard, 1, -420f);
    }
}

/*
 * Runs the book-title game on top of the shared state machine. Introduction loads the chosen
 * content's book prefab into BookContainer and parks it off screen to the right. Each book shown
 * slides in from the right to the centre, tilting from -25 degrees to upright. Each book hidden
 * slides out to the left while tilting to 25 degrees. The off-screen positions are computed from
 * marker transforms and the sprite's width each time they are read.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BookItController : BasicGameController
{
	public GameObject BookContainer;

	public RectTransform BookLeftPosition;

	public RectTransform BookCenterPosition;

	public RectTransform BookRightPosition;

	private ContentManager.BookItContent _ActiveContent;

	private RectTransform _ActiveBook;

	private TextMeshProUGUI _ActiveBookTitle;

	private Image _ActiveBookSprite;

	/// <summary>
	/// Places the book past the left marker by half the sprite width plus 250. With a marker at x =
	/// -800 and a sprite 400 wide, the result is -800 - 200 - 250 = -1250.
	/// </summary>
	private Vector2 LeftPosition => new Vector2(BookLeftPosition.localPosition.x, BookLeftPosition.localPosition.y) - new Vector2(_ActiveBookSprite.rectTransform.sizeDelta.x * 0.5f, 0f) - new Vector2(250f, 0f);

	private Vector2 CenterPosition => BookCenterPosition.localPosition;

	/// <summary>
	/// Mirrors LeftPosition: past the right marker by half the sprite width plus 250.
	/// </summary>
	private Vector2 RightPosition => new Vector2(BookRightPosition.localPosition.x, BookRightPosition.localPosition.y) + new Vector2(_ActiveBookSprite.rectTransform.sizeDelta.x * 0.5f, 0f) + new Vector2(250f, 0f);

	protected override IEnumerator StartState(State state)
	{
        yield return base.StartState(state);
		switch (state)
		{
		case State.Introduction:
			_ActiveContent = Singleton<ContentManager>.Instance.FindRandomContent(ContentManager.GameType.BookIt) as ContentManager.BookItContent;
			// The prefab path is built from the content ID as Content/BookIt/<ID>/Book.
			GameObject bookObject = Object.Instantiate(Resources.Load<GameObject>("Content/BookIt/" + _ActiveContent.ID + "/Book"));
			bookObject.transform.SetParent(BookContainer.transform,false);
			bookObject.transform.localScale = Vector3.one;
			_ActiveBook = bookObject.GetComponent<RectTransform>();
			_ActiveBookSprite = bookObject.GetComponentInChildren<Image>();
			_ActiveBookTitle = bookObject.GetComponentInChildren<TextMeshProUGUI>();
			// RightPosition reads _ActiveBookSprite, so it can only be used after the sprite is
			// found on the line above.
			_ActiveBook.anchoredPosition = RightPosition;
			while (Singleton<LoadingScreen>.Instance.IsShowing)
			{
				yield return null;
			}
			Singleton<AudioManager>.Instance.PlayMusic("Extra Extra - Gameplay", 1f, true);
			ChangeState(State.RevealPrompt);
			break;
		case State.RevealPrompt:
			if (Singleton<GameManager>.Instance.FamilyMode)
			{
				SetHouseAnswers(_ActiveContent.FamilyModeHouseAnswers);
			}
			else
			{
				SetHouseAnswers(_ActiveContent.HouseAnswers);
			}
			// Shows the book with the fixed title text and no hold before input opens.
			yield return ShowBook("Book Title Here", 0f);
			ChangeState(State.InputCheck);
			break;
		case State.RevealAnswers:
		{
			Answer[] inputArray = _UserInput[_CurrentRound].ToArray();
			foreach (Answer answer in inputArray)
			{
				// Each answer is shown as the title for 4 seconds, then the book leaves to the
				// left.
				yield return ShowBook(answer.Value, 4f);
				yield return HideBook();
			}
			ChangeState(State.VotingCheck);
			break;
		}
		case State.RevealResults:
		{
			List<Answer> orderedAnswers = CalculateVoteOrderedInput();
			foreach (Answer answer in orderedAnswers)
			{
				// In results each title holds 2 seconds and its vote is resolved before the book
				// leaves.
				yield return ShowBook(answer.Value, 2f);
				yield return ResolveVote(answer.User.ID);
				yield return HideBook();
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

	private IEnumerator ShowBook(string bookText, float waitDuration)
	{
		_ActiveBookTitle.text = bookText;
		_ActiveBook.anchoredPosition = RightPosition;
		// Resets the book to the right at a -25 degree tilt. It rotates and moves over the same
		// 1.5 seconds, and only the move is waited on.
		_ActiveBook.localEulerAngles = new Vector3(0f, 0f, -25f);
		_ActiveBook.DORotate(Vector3.zero, 1.5f);
		yield return _ActiveBook.DOAnchorPos(CenterPosition, 1.5f)
			.WaitForCompletion();
		yield return Yielders.Seconds(waitDuration);
	}

	private IEnumerator HideBook()
	{
		// The rotation and the move both take 1.5 seconds, so the book reaches LeftPosition at a
		// 25 degree tilt.
		_ActiveBook.DORotate(new Vector3(0f, 0f, 25f), 1.5f);
		yield return _ActiveBook.DOAnchorPos(LeftPosition, 1.5f)
			.WaitForCompletion();
	}
}

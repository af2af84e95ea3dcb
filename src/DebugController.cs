/*
 * Builds a debug menu with one button per content entry. Clicking a button sets that content as
 * the game's override, switches to Debug mode, and loads the scene for that game type. It also
 * mirrors and sets the house-answer override, and can send achievement events in bulk.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugController : MonoBehaviour
{
	public Toggle HouseAnswerOverrideToggle;
	public DebugPromptButton Template;

	public RectTransform Content;

	private List<DebugPromptButton> _SpawnedPromptButtons = new List<DebugPromptButton>();
	private void Start()
	{
		// Each button is subscribed to the click handler and kept in a list, so OnDestroy can
		// unsubscribe it.
		List<ContentManager.Content> allContent = Singleton<ContentManager>.Instance.AllContent;
		for (int i = 0; i < allContent.Count; i++)
		{
			ContentManager.Content content = allContent[i];
			GameObject buttonObject = Object.Instantiate(Template.gameObject);
			buttonObject.transform.SetParent(Content,false);
			buttonObject.transform.localScale = Vector3.one;
			DebugPromptButton promptButton = buttonObject.GetComponent<DebugPromptButton>();
			promptButton.SetData(content);
			promptButton.OnClick += HandlePromptButtonClick;
			_SpawnedPromptButtons.Add(promptButton);
		}
		// Selects the first button so keyboard or controller navigation has a start point; this
		// needs at least one content entry.
		_SpawnedPromptButtons[0].GetComponent<Button>().Select();
		// The toggle starts from GameManager's current value, and SetHouseAnswerOverride writes
		// changes back.
		HouseAnswerOverrideToggle.isOn = Singleton<GameManager>.Instance.HouseAnswerOverride;
	}

	private void OnDestroy()
	{
		for (int i = 0; i < _SpawnedPromptButtons.Count; i++)
		{
			_SpawnedPromptButtons[i].OnClick -= HandlePromptButtonClick;
		}
	}

	public void SetHouseAnswerOverride(bool houseAnswerOverride)
	{
		Singleton<GameManager>.Instance.HouseAnswerOverride = houseAnswerOverride;
	}
    public void Handle10SessionsPlayedClick()
    {
        // Sends SESSION_PLAYED ten times in a row; the handler below sends MINI_GAME_PLAYED one
        // hundred times.
        for (int i = 0; i < 10; i++)
        {
            Singleton<AchievementManager>.Instance.SendEvent("SESSION_PLAYED", null);
        }
    }
    public void Handle100MiniGamesPlayedClick()
    {
        for (int i = 0; i < 100; i++)
        {
            Singleton<AchievementManager>.Instance.SendEvent("MINI_GAME_PLAYED", null);
        }
    }
	private void HandlePromptButtonClick(DebugPromptButton debugPromptButton)
	{
		// The override and the mode are set before the scene loads. BlankoMatic passes 6 instead
		// of 2 as the third argument, and any game type not listed loads nothing.
		Singleton<GameManager>.Instance.ContentOverride = debugPromptButton.Content;
		Singleton<GameManager>.Instance.CurrentMode = GameManager.GameMode.Debug;
		switch (debugPromptButton.Content.GameType)
		{
		case ContentManager.GameType.SubTheTitle:
			Singleton<SceneLoader>.Instance.LoadScene("SubTheTitle", Color.black, 2f, false);
			break;
		case ContentManager.GameType.ExtraExtra:
			Singleton<SceneLoader>.Instance.LoadScene("ExtraExtra", Color.black, 2f, false);
			break;
		case ContentManager.GameType.BlankoMatic:
            Singleton<SceneLoader>.Instance.LoadScene("BlankoMatic", Color.black, 6f, false);
			break;
		case ContentManager.GameType.BookIt:
			Singleton<SceneLoader>.Instance.LoadScene("BookIt", Color.black, 2f, false);
			break;
		case ContentManager.GameType.SurveySays:
			Singleton<SceneLoader>.Instance.LoadScene("SurveySays", Color.black, 2f, false);
			break;
		}
	}
}

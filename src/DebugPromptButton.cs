/*
 * Holds one content entry for a debug button, labels it, and passes itself to OnClick subscribers
 * when HandleClick runs.
 */
using TMPro;
using UnityEngine;

public class DebugPromptButton : MonoBehaviour
{
	public delegate void DebugPromptButtonDelegate(DebugPromptButton debugPromptButton);

	public TextMeshProUGUI PromptText;

	public ContentManager.Content Content { get; private set; }

	public event DebugPromptButtonDelegate OnClick;

	public void SetData(ContentManager.Content content)
	{
		Content = content;
		// The label reads GameType[ID], such as BookIt[3] for BookIt content with ID 3.
		PromptText.text = content.GameType.ToString() + "[" + content.ID + "]";
	}

	public void HandleClick()
	{
		if (this.OnClick != null)
		{
			this.OnClick(this);
		}
	}
}

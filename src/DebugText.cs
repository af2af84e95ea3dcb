/*
 * Mirrors log messages into this object's TextMeshPro text. It runs when OverrideDebug is set or
 * in a debug build outside the editor; otherwise it destroys itself during Init.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DebugText : Singleton<DebugText>
{
	public bool OverrideDebug;

	public int LineLimit = 10;

	private List<string> _DebugText = new List<string>();

	protected override void Init()
	{
		base.Init();
		_DebugText = new List<string>();
		if (OverrideDebug || (Debug.isDebugBuild && !Application.isEditor))
		{
			Application.logMessageReceived += HandleLog;
		}
		else
		{
			Object.Destroy(gameObject);
		}
	}

	protected override void OnWillBeDestroyed()
	{
		base.OnWillBeDestroyed();
		if (OverrideDebug || Debug.isDebugBuild)
		{
			Application.logMessageReceived -= HandleLog;
		}
	}

	private void HandleLog(string condition, string stackTrace, LogType type)
	{
		// The list is cleared only once it holds more than LineLimit lines. With the limit at 10,
		// the display grows to 11 lines, then starts again at 1.
		if (_DebugText.Count > LineLimit)
		{
			_DebugText.Clear();
		}
		_DebugText.Add(condition);
		string str = string.Empty;
		for (int i = 0; i < _DebugText.Count; i++)
		{
			str = str + _DebugText[i] + "\n";
		}
		GetComponent<TextMeshProUGUI>().text = str;
	}
}

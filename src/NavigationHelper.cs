/*
 * Remembers one selectable and the helper that had focus before it; Select makes this helper
 * current and selects it, and LoseFocus hands focus back to the previous helper.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationHelper : MonoBehaviour
{
	[SerializeField] private Selectable _Selectable;

	public static NavigationHelper CurrentHelper { get; set; }

	private NavigationHelper _PrevHelper;
	public NavigationHelper PreviousNavigation
	{
		get
		{
			return _PrevHelper;
		}
		set
		{
			_PrevHelper = value;
		}
	}

	public Selectable Selectable 
	{ 
		get { return _Selectable; } 
		set { _Selectable = value; }
	}

	public void Select()
	{
		if (_Selectable)
		{
			CurrentHelper = this;
			_Selectable.Select();
		}
	}

	public void LoseFocus()
	{
		if (_PrevHelper)
		{
			_PrevHelper.Select();
		}
	}
}

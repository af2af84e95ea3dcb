/*
 * Destroys its GameObject at Start in any build that is not a debug build.
 */
using UnityEngine;

public class DebugOnly : MonoBehaviour
{
	private void Start()
	{
		if (!Debug.isDebugBuild)
		{
			Object.Destroy(gameObject);
		}
	} 
}

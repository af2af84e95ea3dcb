/*
 * At startup, outside the editor or when started from the Static scene, shows the spinner and
 * additively loads StaticCanvas if it is not loaded yet. It then waits two seconds, loads
 * SceneToLoad through SceneLoader, and hides the spinner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FirstLoadController : MonoBehaviour
{
	public string SceneToLoad;

	private IEnumerator Start()
	{
		Debug.Log("[TEMP] FirstLoadController::Start");
		yield return null;
		if (!Application.isEditor || SceneManager.GetActiveScene().name.Equals("Static"))
		{	
			Singleton<SpinnerController>.Instance.SetActive(true, true);
			Debug.Log("[TEMP] Loading StaticCanvas");
			if (!SceneManager.GetSceneByName("StaticCanvas").isLoaded)
			{
				Debug.Log("[TEMP] Loading StaticCanvas : a");
				AsyncOperation ao = SceneManager.LoadSceneAsync("StaticCanvas", LoadSceneMode.Additive);
				// With activation held, Unity stops progress at 0.9 when loading finishes. The
				// loop then allows activation and keeps yielding until isDone.
				ao.allowSceneActivation = false;
				while (!ao.isDone)
				{
					if (ao.progress >= 0.9f)
					{
						ao.allowSceneActivation = true;
					}
					yield return null;
				}
			}
			Debug.Log("[TEMP] Static Canvas Loaded");
            yield return Yielders.Seconds(2f);
			yield return Singleton<SceneLoader>.Instance.LoadSceneCoroutine(SceneToLoad, Color.black, 0f, true);
			Singleton<SpinnerController>.Instance.SetActive(false, false);
		}
	}
}

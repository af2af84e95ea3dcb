using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine;
using MLibrary;
using System;

//! Loading manager singleton class. Handles loading game scenes and initial resource loading. 
/*!
    Manages loading and unloading of scenes.
*/
public class SceneLoader : Singleton<SceneLoader> {
	/// <summary>
	/// Camera in the persistent Static scene; its background colour shows during the transition.
	/// </summary>
	public Camera StaticCamera;

	// Loads a non-static scene with a loading screen in transition.
	public void LoadScene(string sceneName, Color clearCol, float minimumTime = 0, bool firstLoad = false) {
		StartCoroutine(LoadSceneInternal(sceneName, minimumTime, clearCol, firstLoad));
	}
	public IEnumerator LoadSceneCoroutine(string sceneName, Color clearCol, float minimumTime = 0, bool firstLoad = false) {
		yield return LoadSceneInternal(sceneName, minimumTime, clearCol, firstLoad);
	}

	private IEnumerator LoadSceneInternal(string sceneName, float minimumTime, Color clearCol, bool firstLoad = false) {
		Debug.Log("[TEMP] Loading: " + sceneName);

		// NavigationHelper.CurrentHelper is cleared before unloading so nothing points into a
		// scene being removed.
		StaticCamera.backgroundColor = clearCol;
		NavigationHelper.CurrentHelper = null;

		if(!firstLoad) {
			LoadingScreen.Instance.Show(sceneName);
			// One frame lets the loading screen render before the heavy unload starts.
			yield return null;
		}

		float currentTime = Time.realtimeSinceStartup;

		// Kills all tweens first so none run on objects from unloaded scenes.
		DG.Tweening.DOTween.KillAll(false);

		// Static and StaticCanvas stay loaded. Counting down, since sceneCount falls as each one
		// goes.
		for(int i = SceneManager.sceneCount - 1; i >= 0; --i) {
            Scene scene = SceneManager.GetSceneAt(i);
            if(scene.isLoaded && !scene.name.Equals("Static") && !scene.name.Equals("StaticCanvas")) {
                AsyncOperation aop = SceneManager.UnloadSceneAsync(scene.name);
                while(!aop.isDone)
                    yield return null;
            }
        }

		// Assets are released only after every scene is unloaded, so the old scenes' references
		// are gone.
		Resources.UnloadUnusedAssets();
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

		Debug.Log("[TEMP] Unloaded scenes and cleaned up assets.");

		yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

		Debug.Log("[TEMP] Scene Loaded!");

		// minimumTime is counted from just after the loading screen shows. With minimumTime 2 and
		// a 0.5 s load, the screen stays about 1.5 s longer.
		while(Time.realtimeSinceStartup - currentTime < minimumTime)
	        yield return null;

	    // The new scene is made active so objects created later go into it and not into Static.
	    SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
        if(!firstLoad)
            LoadingScreen.Instance.Hide();

		Debug.Log("[TEMP] Loaded: " + sceneName);
	}
}

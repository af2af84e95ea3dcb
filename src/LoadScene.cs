/*
 * Loads a scene by name through SceneLoader, suited to a UnityEvent in the inspector.
 */
using UnityEngine;

public class LoadScene : MonoBehaviour {

    public void Load(string sceneToLoad) {
        // Only the scene name varies; the other arguments are fixed.
        SceneLoader.Instance.LoadScene(sceneToLoad, Color.black, 0f, false);
    }
}

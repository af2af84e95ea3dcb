using UnityEngine;

#if UNITY_STANDALONE_WIN
using Steamworks;
#endif


public class PlatformInitialization : MonoBehaviour {


#if !UNITY_PS4
    private void Awake() {

        SteamManager.Initialize();

        StartCoroutine(SteamManager.UpdateSteam());
    }

    private void OnEnable() {

    }

    private void OnDestroy() {

        SteamManager.Shutdown();

    }

    // Update is called once per frame
    private void Update() {

        SteamManager.Update();

    }
#endif
}

/*
 * Wii U platform singleton that exposes a server token and the last error code, both settable only
 * from inside the class. Start and CheckConnection are coroutines that end immediately.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.CFU;
using MLibrary;
using UnityEngine.UI;
public class WiiUPlatformManager : Singleton<WiiUPlatformManager> {
    public string IndependentServerToken { get; private set; }

    public int LastDisplayedError { get; private set; }

    protected override void Init() {
        base.Init();
    }
    private IEnumerator Start() {
        yield break;
    }
    private void Update() {
    }

    public IEnumerator CheckConnection() {
        yield break;
    }
    protected override void OnWillBeDestroyed() {
        base.OnWillBeDestroyed();
    }
}

/*
 * Xbox One platform singleton whose setup and teardown only call the base hooks.
 */
using MLibrary;
using UnityEngine;
public class XboxOnePlatformManager : Singleton<XboxOnePlatformManager> {
    protected override void Init() {
        base.Init();
    }
    protected override void OnWillBeDestroyed() {
        base.OnWillBeDestroyed();
    }
}

/*
 * Singleton whose input dialog method and Init add no behaviour beyond the base.
 */
using UnityEngine;

public class PS4PlatformManager : Singleton<PS4PlatformManager> {

    public void ShowInputDialog(string defaultText, string title, uint maxLength) {
    }

    protected override void Init() {
        base.Init();

    }
}

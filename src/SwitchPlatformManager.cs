/*
 * Switch platform singleton that adds nothing to the Singleton base.
 */
using MLibrary;
using UnityEngine;
public class SwitchPlatformManager : Singleton<SwitchPlatformManager> {
}

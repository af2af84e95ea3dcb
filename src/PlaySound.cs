/*
 * Forwards a sound name to the shared AudioManager, which looks it up and plays it.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour {
    public void Play(string soundName) {
        Singleton<AudioManager>.Instance.PlaySound(soundName);
    }
}

/*
 * Switches on the objects in Sequence one after another every UpdateRate seconds, wrapping back to
 * the first, inside a coroutine that Activate starts and Deactivate stops.
 */
using UnityEngine;
using System.Collections;

public class SequenceActivate : MonoBehaviour {

    public GameObject[] Sequence;
    public float UpdateRate = 0.5f;
    public bool PingPong;
    public bool Loop = true;
    public bool LeavePreviousActive;
    public bool ActivateOnStart;

    private Coroutine _ActiveRoutine;

    public void Activate() {
        _ActiveRoutine = StartCoroutine(ActivateCoroutine());
    }
    public void Deactivate() {
        // Stopping leaves the objects exactly as they were at that moment.
        if (_ActiveRoutine != null)
            StopCoroutine(_ActiveRoutine);
    }
    void Start() {
        if (ActivateOnStart) {
            Activate();
        }
    }

    IEnumerator ActivateCoroutine() {

        // Every object starts inactive, so the first step shows only index 0.
        foreach (GameObject G in Sequence) {
            G.SetActive(false);
        }

        int idx = 0;

        while (true) {


            // On wrap-around with LeavePreviousActive, all objects are cleared and the sequence
            // waits one extra UpdateRate before index 0 returns. This gives a blank pause between
            // cycles.
            if(idx >= Sequence.Length) {
                idx = 0;
                if (LeavePreviousActive) {
                    foreach (GameObject G in Sequence) {
                        G.SetActive(false);
                    }
                    yield return Yielders.Seconds(UpdateRate);
                }
            }

            // Previous index with wrap-around: with 3 objects, idx 0 gives negIdx 2. Sequence
            // needs at least one object for this index to be valid.
            int negIdx = idx - 1;
            if (negIdx < 0)
                negIdx = Sequence.Length - 1;
           

                if (!LeavePreviousActive)
                    Sequence[negIdx].SetActive(false);

                Sequence[idx].SetActive(true);
                yield return Yielders.Seconds(UpdateRate);
                idx++;
            
        }
    }
}

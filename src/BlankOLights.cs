/*
 * Turns all Lights off, shuffles them, and then lights them one at a time in that shuffled order,
 * stepping every Speed seconds forever.
 */
using System.Collections;
using UnityEngine;

public class BlankOLights : MonoBehaviour
{
	public GameObject[] Lights;

	public float Speed = 0.25f;

	 private IEnumerator Start()
	{
		int idx = 0;
		for (int i = 0; i < Lights.Length; i++)
		{
			Lights[i].SetActive(value: false);
		}
		RandomExtensions.Shuffle(new System.Random(), Lights);
        while (true)
        {
            // Switches off the previous light, wrapping to the last light when idx is 0, so
            // exactly one light is on after each step.
            Lights[idx > 0 ? idx - 1 : Lights.Length - 1].SetActive(false);
            Lights[idx].SetActive(value: true);
            idx = (idx + 1) % Lights.Length;
            yield return Yielders.Seconds(Speed);
        }
    }
}

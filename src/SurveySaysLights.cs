/*
 * Runs a repeating chase over a strip of lights, and SetLights sets the step time. At each step
 * the light at _CurrentIndex is turned off and the next fourteen are turned on, wrapping round the
 * array.
 */
using System.Collections;
using UnityEngine;

public class SurveySaysLights : MonoBehaviour
{
    private const int LIGHT_LENGTH = 15;
    private uint _CurrentIndex;

    [SerializeField]
    private FinalScoreLight[] _FinalScoreLights;

    public void SetLights(float time)
    {
        // Stops any earlier chase first, so only one loop runs and the new step time applies at
        // once.
        StopAllCoroutines();
        StartCoroutine(LightsEffect(time));
    }

    private IEnumerator LightsEffect(float time)
    {
        // Continuously cycle lights
        while (true)
        {
            for (int i = 0; i < LIGHT_LENGTH; i++)
            {
                // For example, with 20 lights, step 0 gives light 0 false and lights 1 to 14 true,
                // and step 1 gives light 1 false and lights 2 to 15 true.
                _FinalScoreLights[(_CurrentIndex + i) % _FinalScoreLights.Length].ActivateLights(i != 0);
            }

            _CurrentIndex++;
            yield return Yielders.Seconds(time);
        }
    }
}

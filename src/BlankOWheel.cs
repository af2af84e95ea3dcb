/*
 * Spins this object about its z axis at Speed degrees per second, scaled by frame time. With
 * DoesRewind set, it runs a cycle instead: forward for TimeBeforeRewind seconds, a pause of
 * StopTime, reverse for RewindingTime, another pause, then repeat. A single timer drives the cycle
 * and is reset at each change of state.
 */
using UnityEngine;

public class BlankOWheel : MonoBehaviour
{
    private enum State
    {
        Forward,
        Rewinding,
        Stopped
    }

    public float Speed = 1f;

    public bool DoesRewind;

    public float TimeBeforeRewind = 5f;

    public float RewindingTime = 2.5f;

    public float StopTime = 1f;

    private float _Timer;

    private State _State;

    private State _LastState = State.Rewinding;
    private void Update()
    {
        if (!DoesRewind)
        {
            base.transform.Rotate(new Vector3(0f, 0f, Speed * Time.deltaTime));
        }
        else if (_State == State.Forward)
        {
            base.transform.Rotate(new Vector3(0f, 0f, Speed * Time.deltaTime));
            _Timer += Time.deltaTime;
            if (_Timer >= TimeBeforeRewind)
            {
                _LastState = _State;
                _State = State.Stopped;
                _Timer = 0f;
            }
        }
        else if (_State == State.Rewinding)
        {
            // Rewinding turns in reverse at four times Speed; with the defaults it turns back 4 ×
            // Speed × 2.5 = 10 × Speed degrees.
            base.transform.Rotate(new Vector3(0f, 0f, (-4f * Speed) * Time.deltaTime));
            _Timer += Time.deltaTime;
            if (_Timer >= RewindingTime)
            {
                _LastState = _State;
                _State = State.Stopped;
                _Timer = 0f;
            }
        }
        else if (_State == State.Stopped)
        {
            _Timer += Time.deltaTime;
            if (_Timer >= StopTime)
            {
                _Timer = 0f;
                // Stopped alternates the phases: after Forward it goes to Rewinding, after
                // Rewinding it goes back to Forward.
                _State = ((_LastState == State.Forward) ? State.Rewinding : State.Forward);
            }
        }
    }
}

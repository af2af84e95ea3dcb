/*
 * Swings this object's z rotation back and forth between MinAngle and MaxAngle at Speed degrees
 * per second, starting from 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class SurveySaysSwingLights : MonoBehaviour
{
    public float Speed = 1;
    public float MinAngle;
    public float MaxAngle;

    private float _Direction = 1;
    private float _Angle;

    void Update()
    {
        _Angle += _Direction * Speed * Time.deltaTime;
        
        // Adjust the direction if we're over the bounds
        if(_Angle >= MaxAngle)
        {
            _Direction = -1;
        }
        else if(_Angle <= MinAngle)
        {
            _Direction = 1;
        }

        transform.localRotation = Quaternion.Euler(0,0, _Angle);
    }
}

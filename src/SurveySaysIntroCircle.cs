using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves along local right at Speed units per second once a 0.5 s start delay has passed.
/// </summary>
public class SurveySaysIntroCircle : MonoBehaviour
{
    /// <summary>
    /// Used only to size the wrap margin as one seventh of the reference width.
    /// </summary>
    int NumVisibleCircles = 7;

    private bool _Initialized;

    public CanvasScaler ParentCanvas;

    public float Speed;

    private IEnumerator Start()
    {
        yield return Yielders.Seconds(0.5f);
        _Initialized = true;
    }

    private void Update()
    {
        if (!_Initialized)
        {
            return;
        }

        // A negative Speed moves the object left, and the else branch below handles that
        // direction.
        transform.Translate(Vector3.right * Speed * Time.deltaTime, Space.Self);

        // If we're going right, and past half the screen and
        // the size of a circle
        if(Speed > 0)
        {
            // The wrap point is half the reference width plus half of one seventh. For a width of
            // 1920 that is 960 + 137.14 = 1097.14, and the object reappears at -1097.14 on the
            // other side.
            if (transform.localPosition.x >= ParentCanvas.referenceResolution.x / 2 + ParentCanvas.referenceResolution.x / NumVisibleCircles / 2)
            {
                transform.localPosition = new Vector3(-ParentCanvas.referenceResolution.x / 2 - ParentCanvas.referenceResolution.x / NumVisibleCircles / 2, transform.localPosition.y, transform.localPosition.z);
            }
        }
        else
        {
            // A Speed of 0 also lands in this branch and has no effect, because the object never
            // moves.
            if (transform.localPosition.x <= -ParentCanvas.referenceResolution.x / 2 - ParentCanvas.referenceResolution.x / NumVisibleCircles / 2)
            {
                transform.localPosition = new Vector3(ParentCanvas.referenceResolution.x / 2 + ParentCanvas.referenceResolution.x / NumVisibleCircles / 2, transform.localPosition.y, transform.localPosition.z);
            }
        }
    }
}

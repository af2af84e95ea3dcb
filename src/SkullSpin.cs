using UnityEngine;

/// <summary>
/// Spins its object about the local Z axis at 60 degrees per second in the negative direction,
/// independent of frame rate.
/// </summary>
public class SkullSpin : MonoBehaviour {
	private void Update()
	{
		transform.Rotate(0f, 0f, -1f * 60f * Time.deltaTime, Space.Self);
	}
}

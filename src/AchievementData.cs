using System;
using UnityEngine;
public class AchievementData : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}

/// <summary>
/// Marked Serializable so Unity can serialize fields of this type.
/// </summary>
[Serializable]
public class IAchievement
{

}

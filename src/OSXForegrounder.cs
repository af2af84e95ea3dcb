/*
 * Component holding a single private flag that starts out true.
 */
using UnityEngine;

public class OSXForegrounder : MonoBehaviour {

    private bool _CallPlugin = true;
}

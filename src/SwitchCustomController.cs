/*
 * Empty MonoBehaviour for a Switch custom controller, with no members.
 */
using MLibrary;
using Rewired;
using UnityEngine;

public class SwitchCustomController : MonoBehaviour {
}

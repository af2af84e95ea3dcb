/*
 * Declares a class PS4MoviePlayer with no members.
 */
using UnityEngine;

public class PS4MoviePlayer {
}

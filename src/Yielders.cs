/*
 * Caches Unity yield instructions, so coroutines reuse one object for end of frame, one for fixed
 * update and one for each wait duration instead of allocating one per yield.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
    public static WaitForEndOfFrame EndOfFrame
    {
        get
        {
            return Yielders._EndOfFrame;
        }
    }
    public static WaitForFixedUpdate FixedUpdate
    {
        get
        {
            return Yielders._FixedUpdate;
        }
    }
    public static WaitForSeconds Seconds(float seconds)
    {
        WaitForSeconds result;
        // The first call for a duration creates and stores a WaitForSeconds. Later calls, such as
        // a second Seconds(0.5f), return that same instance.
        if (!Yielders._TimeInterval.TryGetValue(seconds, out result))
        {
            Yielders._TimeInterval.Add(seconds, result = new WaitForSeconds(seconds));
        }
        return result;
    }
    /// <summary>
    /// Keys are compared with Mathf.Approximately. The capacity of 100 is only the starting size.
    /// </summary>
    private static Dictionary<float, WaitForSeconds> _TimeInterval = new Dictionary<float, WaitForSeconds>(100, new Yielders.FloatComparer());
    private static WaitForEndOfFrame _EndOfFrame = new WaitForEndOfFrame();
    private static WaitForFixedUpdate _FixedUpdate = new WaitForFixedUpdate();
    private class FloatComparer : IEqualityComparer<float>
    {
        bool IEqualityComparer<float>.Equals(float x, float y)
        {
            return Mathf.Approximately(x, y);
        }
        int IEqualityComparer<float>.GetHashCode(float obj)
        {
            return obj.GetHashCode();
        }
    }
}

/*
 * Extension that shuffles an array in place with the Fisher–Yates method.
 */
using System;

public static class RandomExtensions
{
    public static void Shuffle<T>(this Random rng, T[] array)
    {
        int n = array.Length;
        while (n > 1)
        {
            // Next(n--) draws k from 0 to old n − 1, then element old n − 1 is swapped with k;
            // arrays of length 0 or 1 stay unchanged.
            int k = rng.Next(n--);
            T temp = array[n];
            array[n] = array[k];
            array[k] = temp;
        }
    }
}

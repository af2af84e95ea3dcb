/*
 * Static helpers: a random alphanumeric string builder and two ParseJson overloads. Each overload
 * reads one top-level key of a LitJson object and returns false when the data, key or value is
 * absent.
 */
using UnityEngine;
using System.Text;
using LitJson;

public class GameUtils
{
    public static string RandomAlphanumericString(int length)
    {
        string characters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        StringBuilder sb = new StringBuilder();
        for (int a = 0; a < length; a++)
        {
            // Random.Range with ints excludes its maximum, so indices run from 0 to 61 across all
            // 62 characters. A length of 0 or less yields an empty string.
            sb.Append(characters[UnityEngine.Random.Range(0, characters.Length)]);
        }

        return sb.ToString();
    }

    public static bool ParseJson(JsonData jsonData, string path, out string outValue)
    {
        outValue = null;

        if (jsonData == null)
        {
            return false;
        }

        if (!jsonData.KeysList.Contains(path))
        {
            return false;
        }

        // Get Value
        JsonData value = jsonData[path];
        if (value == null)
        {
            return false;
        }

        // Parse Value
        if (value.IsString)
        {
            outValue = (string)value;
            return true;
        }

        // Non-string values fail: for {"id": 5} and path "id", this returns false with outValue
        // null.
        return false;
    }

    public static bool ParseJson(JsonData jsonData, string path, out JsonData outValue)
    {
        outValue = null;

        if (jsonData == null)
        {
            return false;
        }

        if (!jsonData.KeysList.Contains(path))
        {
            return false;
        }

        // Get Value
        JsonData value = jsonData[path];
        if (value == null)
        {
            return false;
        }

        // Parse Value
        outValue = value;
        // Any present non-null value succeeds here, objects and arrays included.
        return true;
    }
}

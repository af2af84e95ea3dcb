using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MLibrary;
using LitJson;

//! Save manager singleton class. Handles saving/loading game data to disk. 
/*!
	Attempts to read the save file path and loads existing data. 
	The private dictionary is a key-value pair that keeps track of all the variables currently stored on the save file. Each value is a string that must be converted to the appropriate type when requested.
*/
public class SaveManager : Singleton<SaveManager> {
    public delegate void BasicDelegate();
    public event BasicDelegate OnSaveLoaded;

    /// <summary>
    /// Values are held as int, double or string. Floats are stored as double so they match what
    /// LitJson reads back from the file.
    /// </summary>
    private Dictionary<string, object> _StoredValues = new Dictionary<string, object>();

    private bool _SaveRequested;
    private bool _SaveActive;

    private static string SaveFilePath {
        get { return Application.persistentDataPath + "/Preferences.json"; }
    }

    protected override void Init() {
        base.Init();

        // Loads at startup; OnSaveLoaded fires during Init, so only handlers added before then get
        // it.
        StartCoroutine(LoadInternal());
    }
    private void Update() {
        // Coalesces several Save calls into one write per frame, and defers while a write is in
        // progress.
        if(_SaveRequested && !_SaveActive) {
            _SaveRequested = false;

            JsonData fileData = new JsonData();
            // Copy all stored values to the save file
            foreach(KeyValuePair<string, object> storedValue in _StoredValues)
                fileData[storedValue.Key] = new JsonData(storedValue.Value);

            StartCoroutine(SaveInternal(fileData)); ;
        }
    }
    protected override void OnWillBeDestroyed() {
        base.OnWillBeDestroyed();
    }

    // Sets the given int value in the save file, overwriting the value that was there previously
    public void SetInt(string key, int value) {
        SetValue(key, value);
    }
    // Sets the given float value in the save file, overwriting the value that was there previously
    public void SetFloat(string key, float value) {
        // A float such as 0.1f is widened to 0.100000001490116 as a double; GetFloat narrows it
        // back.
        SetValue(key, (double)value);
    }
    // Sets the given string value in the save file, overwriting the value that was there previously
    public void SetString(string key, string value) {
        SetValue(key, value);
    }

    // Returns the int value with the given key, returning 0 if it doesn't exist.
    public int GetInt(string key) {
        // Type mismatch returns 0 too: a key saved with SetFloat reads 0 through GetInt.
        return GetValue<int>(key);
    }
    // Returns the float value with the given key, returning 0.0 if it doesn't exist.
    public float GetFloat(string key) {
        return (float)GetValue<double>(key);
    }
    // Returns the string value with the given key, returning "" if it doesn't exist.
    public string GetString(string key) {
        string stringValue = GetValue<string>(key);
        return (stringValue != null) ? stringValue : "";
    }

    // Returns true if the save file contains the given key
    public bool HasKey(string key) {
        return _StoredValues.ContainsKey(key);
    }

    // Deletes the value of the given key
    public void DeleteKey(string key) {
        if(_StoredValues.ContainsKey(key))
            _StoredValues.Remove(key);
    }
    // Deletes all values
    public void DeleteAll() {
        _StoredValues.Clear();
    }

    // Saves the values to the file
    public void Save() {
        _SaveRequested = true;
    }

    // Deletes the file from disk
    public static void DeleteFromDisk() {
        if(!string.IsNullOrEmpty(SaveFilePath) && File.Exists(SaveFilePath))
            File.Delete(SaveFilePath);
    }

    // Imports and loads data from a file on disk
    private IEnumerator LoadInternal() {
        if(File.Exists(SaveFilePath))
            LoadSaveFromJSON(JsonMapper.ToObject(File.ReadAllText(SaveFilePath)));

        if(OnSaveLoaded != null)
            OnSaveLoaded();

        yield break;
    }
    // Exports the stored data to a file on disk
    private IEnumerator SaveInternal(JsonData jsonData) {
        // The write is synchronous, so _SaveActive is never seen as true from Update.
        _SaveActive = true;

        File.WriteAllText(SaveFilePath, jsonData.ToJson());

        _SaveActive = false;

        yield break;
    }

    // Loads all variables into the savemanager dictionary
    private void LoadSaveFromJSON(JsonData preferencesData) {
        _StoredValues.Clear();

        List<string> keys = preferencesData.KeysList;
        for(int i = 0; i < keys.Count; ++i) {
            object value = null;

            string currentKey = keys[i];
            JsonData storedValue = preferencesData[currentKey];

            // Add the stored value and key to the savemanager dictionary
            if(storedValue.IsInt)
                value = (int)storedValue;
            else if(storedValue.IsDouble)
                value = (double)storedValue;
            else if(storedValue.IsString)
                value = (string)storedValue;

            _StoredValues.Add(currentKey, value);
        }
    }
    // Stores the value in the save manager dictionary.
    private void SetValue(string key, object value) {
        if(_StoredValues.ContainsKey(key))
            _StoredValues[key] = value;
        else
            _StoredValues.Add(key, value);
    }
    // Returns the storedvalue in the save manager with the key, or default if it does not exist.
    private T GetValue<T>(string key) {
        if(_StoredValues.ContainsKey(key)) {
            object storedValue = _StoredValues[key];
            // A stored null fails the is test, so the default is returned.
            if(storedValue is T)
                return (T)storedValue;
        }
        return default(T);
    }
}

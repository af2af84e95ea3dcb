// Job 16: SaveManager's values, one write of Preferences.json per frame, the file read again by a
// SaveManager waking at start, and GameManager's NewPlayer flag read from it.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// A second singleton of T woken in Static, as the start wakes the first; handlers go on before it
    /// wakes. It is left inactive there afterwards: destroying it would end T's singleton for the run.
    /// </summary>
    static T WakeInStatic<T>(Action<T> beforeAwake) where T : MonoBehaviour
    {
        var active = SceneManager.GetActiveScene();
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Static"));
        var go = new GameObject("Woken " + typeof(T).Name);
        SceneManager.SetActiveScene(active);
        go.SetActive(false);
        var woken = go.AddComponent<T>();
        beforeAwake(woken);
        go.SetActive(true);
        go.SetActive(false);
        return woken;
    }

    [Fact]
    public void PreferencesAreWrittenOncePerFrameAndReadAgainAtStart()
    {
        World.Boot();
        var save = SaveManager.Instance;
        string file = Path.Combine(Application.persistentDataPath, "Preferences.json");
        Assert.StartsWith(World.DataPath, file);
        bool hadNewPlayer = save.HasKey(GameConstants.NewPlayer);
        int newPlayer = save.GetInt(GameConstants.NewPlayer);
        try
        {
            save.SetInt("Test.Int", 7);
            save.SetFloat("Test.Float", 0.1f);
            save.SetFloat("Test.Whole", 2f);
            save.SetString("Test.String", "a \"quoted\" é");
            Assert.True(save.GetInt("Test.Int") == 7 && save.GetFloat("Test.Float") == 0.1f && save.HasKey("Test.String"));
            // Another type's key or a missing one reads as the default.
            Assert.True(save.GetInt("Test.Float") == 0 && save.GetString("Test.Int") == "" && save.GetFloat("Test.Missing") == 0f);

            File.Delete(file);
            save.Save();
            save.SetInt("Test.Int", 8);
            save.Save();
            Assert.False(File.Exists(file));
            EngineHost.RunFrame(0.05f);
            Assert.Contains("\"Test.Int\":8", File.ReadAllText(file));
            File.Delete(file);
            EngineHost.RunFrame(0.05f);
            Assert.False(File.Exists(file));
            save.Save();
            EngineHost.RunFrame(0.05f);

            bool loaded = false;
            var woken = WakeInStatic<SaveManager>(m => m.OnSaveLoaded += () => loaded = true);
            Assert.True(loaded && woken.GetInt("Test.Int") == 8 && woken.GetFloat("Test.Float") == 0.1f && woken.GetFloat("Test.Whole") == 2f);
            Assert.Equal("a \"quoted\" é", woken.GetString("Test.String"));

            // GameManager reads NewPlayer when it wakes: a missing flag is a new player.
            save.SetInt(GameConstants.NewPlayer, 1);
            Assert.False(WakeInStatic<GameManager>(g => { }).NewPlayer);
            save.DeleteKey(GameConstants.NewPlayer);
            Assert.True(WakeInStatic<GameManager>(g => { }).NewPlayer);
        }
        finally
        {
            foreach (var key in new[] { "Test.Int", "Test.Float", "Test.Whole", "Test.String" }) save.DeleteKey(key);
            if (hadNewPlayer) save.SetInt(GameConstants.NewPlayer, newPlayer); else save.DeleteKey(GameConstants.NewPlayer);
            save.Save();
            EngineHost.RunFrame(0.05f);
        }
    }
}

using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Scope = AssetManager.Scope;

public class AssetTests
{
    /// <summary>
    /// The game's AssetManager, a singleton made on first use. It is made while Static is the active
    /// scene, so that it outlives scene changes as the persistent singletons do.
    /// </summary>
    static AssetManager Manager()
    {
        World.Boot();
        if (!Singleton<AssetManager>.Initialized)
        {
            var active = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Static"));
            _ = AssetManager.Instance;
            SceneManager.SetActiveScene(active);
        }
        return AssetManager.Instance;
    }

    static string LocalFolder => Path.GetFullPath(Application.dataPath + "/../AssetBundles/" + AssetManager.Platform);

    static void Write(string bundle, string json) => File.WriteAllText(Path.Combine(LocalFolder, bundle), json);

    /// <summary>Runs frames until the errors logged since <paramref name="from"/> reach the count; takes them off.</summary>
    static string[] TakeErrors(int from, int count)
    {
        World.RunRealTime(() => EngineHost.Errors.Count >= from + count, 10f, "logged errors");
        var errors = EngineHost.Errors.GetRange(from, count).ToArray();
        EngineHost.Errors.RemoveRange(from, count);
        return errors;
    }

    [Fact]
    public void InSimulationContainersAreLoadedAtOnceAndAssetsComeFromResources()
    {
        var assets = Manager();
        Assert.Equal(AssetManager.Mode.Simulation, assets.AssetMode);
        var file = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Simulation", "Menus", "Title.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "Party time");
        try
        {
            var menus = assets.LoadAssetBundle("Menus");
            Assert.True(menus.IsLoaded);
            Assert.Equal("Menus", menus.Name);
            Assert.Equal(1, menus.ReferenceCount);
            Assert.Equal("Party time", menus.LoadAsset<TextAsset>("Title").text);
            Assert.Null(menus.LoadAsset<TextAsset>("Missing"));
        }
        finally { Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(file)), true); }
    }

    [Fact]
    public void DownloadAddressFollowsTheMode()
    {
        var assets = Manager();
        var platform = EngineHost.Platform;
        bool debugBuild = Debug.isDebugBuild;
        try
        {
            Assert.Equal("", assets.AssetDownloadURL);
            assets.AssetMode = AssetManager.Mode.Local;
            // This machine's player: only Windows and macOS players map to "Standalone"; others leave
            // an empty segment.
            string expected = EngineHost.Platform == RuntimePlatform.LinuxPlayer ? "" : "Standalone";
            Assert.Equal("file:///" + Application.dataPath + "/../AssetBundles/" + expected + "/", assets.AssetDownloadURL);
            EngineHost.Platform = RuntimePlatform.PS4;
            Assert.EndsWith("/../AssetBundles/PS4/", assets.AssetDownloadURL);

            assets.AssetMode = AssetManager.Mode.Server;
            assets.DevelopmentURL = "http://dev";
            assets.ProductionURL = "http://prod";
            Debug.isDebugBuild = true;
            Assert.Equal("http://dev/PS4/", assets.AssetDownloadURL);
            Debug.isDebugBuild = false;
            Assert.Equal("http://prod/PS4/", assets.AssetDownloadURL);
        }
        finally
        {
            assets.AssetMode = AssetManager.Mode.Simulation;
            EngineHost.Platform = platform;
            Debug.isDebugBuild = debugBuild;
        }
    }

    [Fact]
    public void WithLocalBundlesTheManifestDependenciesReferencesAndDownloadsFollowTheRules()
    {
        var assets = Manager();
        var platform = EngineHost.Platform;
        // The Standalone player's folder: on this machine's own player (Linux) the manifest's address
        // would be the folder itself.
        EngineHost.Platform = RuntimePlatform.WindowsPlayer;
        assets.AssetMode = AssetManager.Mode.Local;
        Directory.CreateDirectory(LocalFolder);
        int errors = EngineHost.Errors.Count;
        try
        {
            // A failed manifest download is logged, and the next call tries again.
            assets.DownloadManifest();
            Assert.Contains("downloading asset bundle manifest", TakeErrors(errors, 1)[0]);
            Write("Standalone", @"{""manifest"": {""ui"": {""hash"": ""1"", ""dependencies"": [""common""]},
                ""common"": {""hash"": ""2""}, ""extra"": {""hash"": ""3""}, ""later"": {}, ""hud"": {""dependencies"": [""gone""]}}}");
            Write("ui", @"{""assets"": {""Title"": ""Party"", ""Logo"": ""L""}, ""mainAsset"": ""Logo""}");
            Write("common", @"{""assets"": {""Font"": ""F""}}");
            assets.DownloadManifest();

            // Names are lowercased; the dependency is loaded first, with Dependent scope.
            var ui = assets.LoadAssetBundle("UI");
            Assert.Same(ui, assets.LoadAssetBundle("ui"));
            Assert.Equal("ui", ui.Name);
            Assert.False(ui.IsLoaded);
            Assert.Null(ui.LoadAsset<TextAsset>("Title"));
            World.RunRealTime(() => ui.IsLoaded, 10f, "the ui bundle");
            var common = assets.LoadAssetBundle("Common", Scope.Dependent);
            Assert.True(common.IsLoaded);
            Assert.Equal(Scope.Dependent, common.Scope);
            Assert.Equal("Party", ui.LoadAsset<TextAsset>("Title").text);
            Assert.Equal("L", ui.LoadAsset<TextAsset>("").text);
            Assert.Null(ui.LoadAsset<TextAsset>("Missing"));

            // References: a Dependent bundle counts each Scene or Manual request (its scope stays);
            // a Scene bundle counts none; a Manual bundle counts every one.
            Assert.Equal(1, common.ReferenceCount);
            Assert.Same(common, assets.LoadAssetBundle("common", Scope.Scene));
            assets.LoadAssetBundle("common", Scope.Manual);
            Assert.Equal(3, common.ReferenceCount);
            Assert.Equal(Scope.Dependent, common.Scope);
            assets.LoadAssetBundle("ui", Scope.Scene);
            assets.LoadAssetBundle("ui", Scope.Manual);
            Assert.Equal(1, ui.ReferenceCount);
            var later = assets.LoadAssetBundle("Later", Scope.Manual);
            assets.LoadAssetBundle("later", Scope.Dependent);
            Assert.Same(later, assets.LoadAssetBundle("later", Scope.Scene));
            Assert.Equal(3, later.ReferenceCount);

            // A failed load is logged; the next request makes a new container that loads.
            Assert.Contains("loading asset bundle with name [later]", TakeErrors(errors, 1)[0]);
            Write("later", "{}");
            var retried = assets.LoadAssetBundle("later");
            Assert.NotSame(later, retried);
            World.RunRealTime(() => retried.IsLoaded, 10f, "the retried bundle");
            Assert.False(later.IsLoaded);

            // A dependency that fails is logged; the bundle that needs it loads all the same.
            Write("hud", "{}");
            var hud = assets.LoadAssetBundle("hud");
            Assert.Contains("[gone]", TakeErrors(errors, 1)[0]);
            World.RunRealTime(() => hud.IsLoaded, 10f, "the hud bundle");

            // A failed download is logged and retried; a downloaded one is not fetched again.
            Assert.Contains("downloading asset bundle with name [extra]", Download(assets, "Extra"));
            Write("extra", "{}");
            Assert.Null(Download(assets, "extra"));
            File.Delete(Path.Combine(LocalFolder, "extra"));
            Assert.Null(Download(assets, "extra"));
        }
        finally
        {
            assets.AssetMode = AssetManager.Mode.Simulation;
            Directory.Delete(Path.GetDirectoryName(LocalFolder), true);
            EngineHost.Platform = platform;
        }
    }

    /// <summary>Runs DownloadAssetBundleAndWait to its end; returns the error it logged, if any.</summary>
    static string Download(AssetManager assets, string bundle)
    {
        int errors = EngineHost.Errors.Count;
        bool done = false;
        IEnumerator Run() { yield return assets.DownloadAssetBundleAndWait(bundle); done = true; }
        assets.StartCoroutine(Run());
        World.RunRealTime(() => done, 10f, "download of " + bundle);
        return errors < EngineHost.Errors.Count ? TakeErrors(errors, 1)[0] : null;
    }
}

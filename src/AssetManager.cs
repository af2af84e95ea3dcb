/*
 * Downloads a platform asset bundle manifest, then downloads or loads bundles and all their
 * dependencies, handing callers reference-counted containers they can pull assets from. Each piece
 * of work runs as a coroutine on this singleton. Bundle coroutines poll each frame until the
 * manifest is present, so a manifest download must be started for them to finish. Lists of
 * downloading and downloaded names, and of loading and loaded containers, let overlapping requests
 * for the same bundle wait on one another instead of repeating the work. In Simulation mode no
 * bundles are touched, and containers read assets from Resources under "Simulation/<name>/".
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class AssetManager : Singleton<AssetManager>
{
    // Enums
    public enum Mode
    {
        Simulation,
        Local,
        Server,
    }

    /// <summary>
    /// The declared order matters: LoadAssetBundle compares scopes with "&gt;", so None &lt;
    /// Dependent &lt; Scene &lt; Manual.
    /// </summary>
    public enum Scope
    {
        None,
        Dependent,
        Scene,
        Manual
    }

    // Public
    public Mode AssetMode = Mode.Simulation;
    public string DevelopmentURL;
    public string ProductionURL;

    /// <summary>
    /// When false (Simulation), every internal coroutine does nothing and every container reports
    /// IsLoaded as true.
    /// </summary>
    public bool UsingAssetBundles
    {
        get
        {
            return (AssetMode != Mode.Simulation);
        }
    }

    /// <summary>
    /// Names the per-platform bundle folder. It is null outside play mode or on any platform not
    /// listed. String concatenation turns that null into an empty segment in the URLs below.
    /// </summary>
    public static string Platform
    {
        get
        {
            if (Application.isPlaying)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                    {
                        return "Standalone";
                    }

                    case RuntimePlatform.WiiU:
                    {
                        return "WiiU";
                    }

                    case RuntimePlatform.PS4:
                    {
                        return "PS4";
                    }

                    case RuntimePlatform.tvOS:
                    {
                        return "tvOS";
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// For example, in Server mode on a Windows debug build with DevelopmentURL "dev", this gives
    /// "dev/Standalone/". Bundle names are appended directly, so every non-empty result ends with
    /// "/".
    /// </summary>
    public string AssetDownloadURL
    {
        get
        {
            switch (AssetMode)
            {
                case Mode.Simulation:
                {
                    return string.Empty;
                }

                case Mode.Local:
                {
                    return "file:///" + Application.dataPath + "/../AssetBundles/" + Platform + "/";
                }

                case Mode.Server:
                {
                    if (Debug.isDebugBuild)
                    {
                        return DevelopmentURL + "/" + Platform + "/";
                    }
                    return ProductionURL + "/" + Platform + "/";
                }

                default:
                {
                    return string.Empty;
                }
            }
        }
    }

    // Protected
    protected override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// Starts the manifest download without giving the caller anything to wait on; use
    /// DownloadManifestAndWait to yield until it finishes.
    /// </summary>
    public void DownloadManifest()
    {
        StartCoroutine(this.DownloadManifestAndWait());
    }

    public IEnumerator DownloadManifestAndWait()
    {
        // A request is already in flight, so poll for its result instead of downloading the
        // manifest twice; a failed request ends the wait too.
        if (this._WasManifestRequested)
        {
            while (this._AssetBundleManifest == null && this._WasManifestRequested)
            {
                yield return null;
            }
        }
        else
        {
            yield return this.DownloadManifestInternal();
        }
    }

    /// <summary>
    /// Only fetches the bundle into the WWW cache and records its name; the bundle object itself is
    /// not kept, so LoadAssetBundle is still needed to use its assets.
    /// </summary>
    public IEnumerator DownloadAssetBundleAndWait(string assetBundleName)
    {
        assetBundleName = this.RemapName(assetBundleName);

        yield return this.DownloadAssetBundleInternal(assetBundleName);
    }

    /// <summary>
    /// Returns a container at once; callers yield on WaitForLoad before reading assets. A new
    /// container gets one reference, and StartCoroutine runs the coroutine up to its first yield,
    /// which already lists the container as loading. A repeat call therefore finds it. For an
    /// existing container, a Manual one gains a reference on every call, and a Dependent one gains
    /// a reference when asked for at a higher scope; its Scope is not raised, so each later
    /// higher-scope request adds one more. In Simulation nothing is listed, so each call makes a
    /// fresh container.
    /// </summary>
    public AssetBundleContainer LoadAssetBundle(string assetBundleName, Scope bundleScope = Scope.Scene, bool suppressDownloadWarning = false)
    {
        assetBundleName = this.RemapName(assetBundleName);

        AssetBundleContainer assetBundleContainer = this.FindAssetBundleContainer(assetBundleName);

        if (assetBundleContainer == null)
        {
            assetBundleContainer = new AssetBundleContainer(assetBundleName);
            assetBundleContainer.Scope = bundleScope;

            assetBundleContainer.AddReference();

            StartCoroutine(this.LoadAssetBundleInternal(assetBundleContainer, suppressDownloadWarning));
        }
        else
        {
            if (assetBundleContainer.Scope == Scope.Manual)
            {
                assetBundleContainer.AddReference();
            }
            else if (bundleScope > assetBundleContainer.Scope)
            {
                if (assetBundleContainer.Scope == Scope.Dependent)
                {
                    assetBundleContainer.AddReference();
                }
            }
        }

        return assetBundleContainer;
    }

    /// <summary>
    /// The flag is set before the request so that DownloadManifestAndWait callers arriving
    /// meanwhile wait instead of sending a second request. The manifest bundle is requested under
    /// the platform name, e.g. ".../Standalone/Standalone".
    /// </summary>
    IEnumerator DownloadManifestInternal()
    {
        if (this.UsingAssetBundles && (this._AssetBundleManifest == null))
        {
            this._WasManifestRequested = true;

            AssetBundleLoadRequest loadRequest = WWWLoadRequest.CreateRequest(this.AssetDownloadURL, AssetManager.Platform);
            yield return loadRequest.Send();

            if (!loadRequest.IsError)
            {
                this._AssetBundleManifest = loadRequest.AssetBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            }
            else
            {
                Debug.LogError("Error [" + loadRequest.Error + "] downloading asset bundle manifest.");
                // Clearing the flag lets waiters stop and lets a later call retry the download.
                this._WasManifestRequested = false;
            }

            loadRequest.Dispose();
        }
    }

    /// <summary>
    /// Recursive: each dependency goes through this same method, with the same waiting and
    /// bookkeeping.
    /// </summary>
    IEnumerator DownloadAssetBundleInternal(string assetBundleName)
    {
        if (this.UsingAssetBundles)
        {
            while (this._AssetBundleManifest == null)
            {
                yield return null;
            }

            // Dependency names come from the manifest when recursing, so they are lowercased here
            // as well.
            assetBundleName = this.RemapName(assetBundleName);

            if (this._DownloadedAssetBundles.Contains(assetBundleName))
            {
                yield break;
            }

            if (this._DownloadingAssetBundles.Contains(assetBundleName))
            {
                while (this._DownloadingAssetBundles.Contains(assetBundleName))
                {
                    yield return null;
                }
            }
            else
            {
                // Marks the name as in flight so parallel calls for it poll above instead of
                // starting another download.
                this._DownloadingAssetBundles.Add(assetBundleName);
            }

            // GetAllDependencies returns the full dependency set, and each recursive call asks
            // again for its own. The downloaded-name check above stops those repeats.
            string[] assetBundleDependencies = this._AssetBundleManifest.GetAllDependencies(assetBundleName);
            for (int i = 0; i < assetBundleDependencies.Length; ++i)
            {
                yield return this.DownloadAssetBundleInternal(assetBundleDependencies[i]);
            }

            // Passing the manifest hash lets LoadFromCacheOrDownload reuse a cached copy of the
            // same version and fetch again only when the hash differs.
            Hash128 hash = this._AssetBundleManifest.GetAssetBundleHash(assetBundleName);
            AssetBundleLoadRequest loadRequest = WWWLoadRequest.CreateRequest(this.AssetDownloadURL, assetBundleName, hash);
            yield return loadRequest.Send();

            if (!loadRequest.IsError)
            {
                this._DownloadedAssetBundles.Add(assetBundleName);
            }
            else
            {
                Debug.LogError("Error [" + loadRequest.Error + "] downloading asset bundle with name [" + assetBundleName + "].");
            }

            // Removed whether or not the download succeeded, so waiting calls always stop polling.
            this._DownloadingAssetBundles.Remove(assetBundleName);
            loadRequest.Dispose();
        }
    }

    IEnumerator LoadAssetBundleInternal(AssetBundleContainer assetBundleContainer, bool suppressDownloadWarning)
    {
        if (this.UsingAssetBundles)
        {
            if (this._LoadedAssetBundles.Contains(assetBundleContainer))
            {
                yield break;
            }

            if (this._LoadingAssetBundles.Contains(assetBundleContainer))
            {
                while (this._LoadingAssetBundles.Contains(assetBundleContainer))
                {
                    yield return null;
                }
            }
            else
            {
                this._LoadingAssetBundles.Add(assetBundleContainer);
            }

            // Listed as loading before the manifest wait, so a request meanwhile finds this
            // container instead of making a second one.
            while (this._AssetBundleManifest == null)
            {
                yield return null;
            }

            // Dependencies go through LoadAssetBundle with Dependent scope, so each gets its own
            // listed, reference-counted container, or a reference on an existing one.
            string[] assetBundleDependencies = this._AssetBundleManifest.GetAllDependencies(assetBundleContainer.Name);
            for (int i = 0; i < assetBundleDependencies.Length; ++i)
            {
                AssetBundleContainer dependentAssetBundleContainer = this.LoadAssetBundle(this.RemapName(assetBundleDependencies[i]), Scope.Dependent, suppressDownloadWarning);

                // A dependency that failed leaves the loading list without a bundle; the wait ends.
                while (!dependentAssetBundleContainer.IsLoaded && this._LoadingAssetBundles.Contains(dependentAssetBundleContainer))
                {
                    yield return null;
                }
            }

            // No hash is passed here, so this is a plain WWW request that does not use the
            // versioned cache.
            AssetBundleLoadRequest loadRequest = WWWLoadRequest.CreateRequest(this.AssetDownloadURL, assetBundleContainer.Name);
            yield return loadRequest.Send();

            if (!loadRequest.IsError)
            {
                assetBundleContainer.AssetBundle = loadRequest.AssetBundle;
                this._LoadedAssetBundles.Add(assetBundleContainer);
            }
            else
            {
                // On failure the container's AssetBundle stays null, so its IsLoaded stays false.
                Debug.LogError("Error [" + loadRequest.Error + "] loading asset bundle with name [" + assetBundleContainer.Name + "].");
            }

            // Leaving the loading list is what ends waits on this container by parents whose
            // dependency failed.
            this._LoadingAssetBundles.Remove(assetBundleContainer);
            loadRequest.Dispose();
        }
    }

    /// <summary>
    /// Searches loaded containers first, then ones still loading; returns null if the name is in
    /// neither list.
    /// </summary>
    AssetBundleContainer FindAssetBundleContainer(string assetBundleName)
    {
        assetBundleName = this.RemapName(assetBundleName);

        AssetBundleContainer foundAssetBundleContainer = this._LoadedAssetBundles.Find(x => x.Name.Equals(assetBundleName));
        if (foundAssetBundleContainer == null)
        {
            foundAssetBundleContainer = this._LoadingAssetBundles.Find(x => x.Name.Equals(assetBundleName));
        }

        return foundAssetBundleContainer;
    }

    /// <summary>
    /// Lowercases only when bundles are in use, matching Unity's lowercase bundle names. Simulation
    /// names keep their case because they form Resources paths.
    /// </summary>
    string RemapName(string assetBundleName)
    {
        if (this.UsingAssetBundles)
        {
            assetBundleName = assetBundleName.ToLower();
        }

        return assetBundleName;
    }

    // Asset Bundle Container
    public class AssetBundleContainer
    {
        public string Name { get; private set; }
        public int ReferenceCount { get; private set; }
        public AssetBundle AssetBundle { get; set; }
        public Scope Scope { get; set; }

        public bool IsLoaded
        {
            get
            {
                // Always true in Simulation, so waits end at once there.
                return !Singleton<AssetManager>.Instance.UsingAssetBundles || (this.AssetBundle != null);
            }
        }

        public AssetBundleContainer(string name)
        {
            this.Name = name;
            this.ReferenceCount = 0;
            this.Scope = Scope.None;
        }

        public void AddReference()
        {
            this.ReferenceCount += 1;
        }

        /// <summary>
        /// Never goes below zero. Nothing shown here unloads a bundle when the count reaches zero.
        /// </summary>
        public void RemoveReference()
        {
            if (this.ReferenceCount > 0)
            {
                this.ReferenceCount -= 1;
            }
        }

        /// <summary>
        /// Returns null until loaded. For example, in Simulation a container named "Ui" asked for
        /// "Button" loads Resources path "Simulation/Ui/Button". With bundles, a null or empty name
        /// returns the bundle's mainAsset.
        /// </summary>
        public T LoadAsset<T>(string assetName) where T:UnityEngine.Object
        {
            if (this.IsLoaded)
            {
                if (Singleton<AssetManager>.Instance.UsingAssetBundles)
                {
                    if (string.IsNullOrEmpty(assetName))
                    {
                        return this.AssetBundle.mainAsset as T;
                    }
                    else
                    {
                        return this.AssetBundle.LoadAsset<T>(assetName);
                    }
                }
                else
                {
                    return Resources.Load<T>("Simulation/" + this.Name + "/" + assetName);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Polls once per frame with no timeout.
        /// </summary>
        public IEnumerator WaitForLoad()
        {
            while (!this.IsLoaded)
            {
                yield return null;
            }
        }
    }

    // Asset Bundle Loading Mechanism
    abstract class AssetBundleLoadRequest
    {
        public abstract AssetBundle AssetBundle { get; }
        public abstract bool IsError { get; }
        public abstract string Error { get; }

        public abstract IEnumerator Send();
        public abstract void Dispose();
    }

    /// <summary>
    /// Wraps one Unity WWW request behind the request interface.
    /// </summary>
    class WWWLoadRequest : AssetBundleLoadRequest
    {
        WWW _LoadRequest;

        public override AssetBundle AssetBundle
        {
            get
            {
                return this._LoadRequest.assetBundle;
            }
        }
        public override string Error
        {
            get
            {
                return this._LoadRequest.error;
            }
        }
        public override bool IsError
        {
            get
            {
                // A null or empty error string counts as success.
                return !string.IsNullOrEmpty(this._LoadRequest.error);
            }
        }

        WWWLoadRequest(WWW loadRequest)
        {
            this._LoadRequest = loadRequest;
        }

        public static WWWLoadRequest CreateRequest(string assetDownloadURL, string assetBundleName)
        {
            // Joins URL and name with no separator, relying on AssetDownloadURL ending in "/".
            return new WWWLoadRequest(new WWW(assetDownloadURL + assetBundleName));
        }

        public static WWWLoadRequest CreateRequest(string assetDownloadURL, string assetBundleName, Hash128 hash)
        {
            return new WWWLoadRequest(WWW.LoadFromCacheOrDownload(assetDownloadURL + assetBundleName, hash));
        }

        public override void Dispose()
        {
            this._LoadRequest.Dispose();
        }

        public override IEnumerator Send()
        {
            // Yielding the WWW object inside a coroutine suspends until the request completes.
            yield return this._LoadRequest;
        }
    }

    // Private
    List<string> _DownloadingAssetBundles = new List<string>();
    /// <summary>
    /// Names whose download succeeded; a failed download is never added, so a later call tries
    /// again.
    /// </summary>
    List<string> _DownloadedAssetBundles = new List<string>();

    List<AssetBundleContainer> _LoadingAssetBundles = new List<AssetBundleContainer>();
    /// <summary>
    /// Containers whose bundle loaded; a failed load is not added.
    /// </summary>
    List<AssetBundleContainer> _LoadedAssetBundles = new List<AssetBundleContainer>();

    /// <summary>
    /// Null until the manifest loads; every bundle coroutine polls on it.
    /// </summary>
    AssetBundleManifest _AssetBundleManifest = null;
    /// <summary>
    /// True while the manifest request is in flight and after it succeeds; reset only on failure.
    /// </summary>
    bool _WasManifestRequested = false;
}

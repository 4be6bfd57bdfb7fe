using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// Loads each bundle once, from the file under StreamingAssets named by the asset's path, and
    /// keeps one LoadAssetProcess per bundle, asset and type.
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager>
    {
        Dictionary<string, LoadedAssetBundle> bundles = new Dictionary<string, LoadedAssetBundle>();
        Dictionary<string, LoadAssetProcess> processes = new Dictionary<string, LoadAssetProcess>();

        LoadedAssetBundle GetBundle(string assetBundleName)
        {
            LoadedAssetBundle bundle;
            if (!bundles.TryGetValue(assetBundleName, out bundle))
            {
                AssetBundle assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, assetBundleName));
                if (assetBundle == null)
                {
                    return null;
                }
                bundle = new LoadedAssetBundle(assetBundle);
                bundles.Add(assetBundleName, bundle);
            }
            return bundle;
        }

        LoadAssetProcess GetProcess(string assetBundleName, string assetName, Type type, bool create)
        {
            string key = assetBundleName + "|" + assetName + "|" + type.FullName;
            LoadAssetProcess process;
            if (!processes.TryGetValue(key, out process) && create)
            {
                LoadedAssetBundle bundle = GetBundle(assetBundleName);
                if (bundle != null)
                {
                    process = new LoadAssetProcess(bundle, assetName, type);
                    processes.Add(key, process);
                }
            }
            return process;
        }

        /// <summary>
        /// The operation finishes when the process has its object; a bundle that can't be loaded
        /// gives one that finishes at once with no asset.
        /// </summary>
        public LoadOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            return new AssetBundleLoadOperation(assetBundleName, GetProcess(assetBundleName, assetName, type, true));
        }

        public object TryGetLoadedAsset(string assetBundleName, string assetName, Type type)
        {
            LoadAssetProcess process = GetProcess(assetBundleName, assetName, type, false);
            return process == null ? null : process.GetLoadedObject();
        }

        public void UnloadAll()
        {
            foreach (LoadedAssetBundle bundle in bundles.Values)
            {
                bundle.AssetBundle.Unload(false);
            }
            bundles.Clear();
            processes.Clear();
        }
    }
}

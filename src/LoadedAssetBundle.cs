using UnityEngine;

namespace Jalledex
{
    /// <summary>
    /// An asset bundle that AssetBundleManager has loaded and keeps until UnloadAll.
    /// </summary>
    public class LoadedAssetBundle
    {
        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            AssetBundle = assetBundle;
        }

        public AssetBundle AssetBundle { get; private set; }
    }
}

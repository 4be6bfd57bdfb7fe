/*
 * Tracks one asset loaded from an already loaded asset bundle, or all assets of an array's element
 * type, and holds the result only through a weak reference. One constructor wraps an asset already
 * in hand, and the other starts an asynchronous load at once. Callers poll TryGetLoadedObject,
 * which completes the request and restarts the load if the asset has been collected.
 */
using UnityEngine;
using System;
using System.Diagnostics;

namespace Jalledex
{
    internal class LoadAssetProcess
    {
        private AssetBundleRequest request;
        private LoadedAssetBundle bundle;
        private Type assetType;

        private string assetName;

        internal bool IsDone { get; private set; }

        internal WeakReference LoadedAsset { get; private set; }


        /// <summary>
        /// IsDone starts true and there is no request, so TryGetLoadedObject reads straight from
        /// the weak reference.
        /// </summary>
        internal LoadAssetProcess(LoadedAssetBundle bundle, UnityEngine.Object asset, string assetName, Type assetType)
        {
            this.bundle = bundle;

            this.assetType = assetType;
            this.assetName = assetName;
            this.LoadedAsset = new WeakReference(asset);
            this.request = null;
            this.IsDone = true;
        }

        internal LoadAssetProcess(LoadedAssetBundle bundle, string assetName, Type assetType)
        {
            this.bundle = bundle;

            this.assetType = assetType;
            this.assetName = assetName;

            LoadAssetAsync();
        }

        private void LoadAssetAsync()
        {
            IsDone = false;
            if (this.assetType.IsArray)
                request = this.bundle.AssetBundle.LoadAllAssetsAsync(assetType.GetElementType());
            else
            {
                string name = this.assetName;
                // When the exact name is missing and the bundle holds a single asset whose name
                // contains it, that full name is used; asking for "hero" from a bundle holding
                // only "assets/res/hero.prefab" loads that asset.
                if (!this.bundle.AssetBundle.Contains(name))
                {
                    string[] names = this.bundle.AssetBundle.GetAllAssetNames();
                    if (names.Length == 1)
                    {
                        string checkname = names[0];
                        if (checkname.Contains(name))
                            name = checkname;
                    }
                }
                request = this.bundle.AssetBundle.LoadAssetAsync(name, assetType);
            }
        }

        internal bool TryGetLoadedObject(out object obj)
        {
            obj = null;
            if (this.IsDone)
            {
                if (LoadedAsset == null)
                    return false;
                obj = LoadedAsset.Target;
                // The asset was collected, so a new request starts and the caller must poll again.
                if (obj == null)
                {//WeakReference and Asset is null? reload!
                    LoadAssetAsync();
                    return false;
                }

                return true;
            }
            else if (this.request.isDone)
            {
                IsDone = true;
                // An array type gets every asset of its element type, as the editor loader does.
                object asset = this.assetType.IsArray ? this.request.allAssets : (object)this.request.asset;
                if (asset != null)
                {
                    LoadedAsset = new WeakReference(asset);
                    obj = asset;
                }
                // With the request dropped, later calls take the first branch.
                this.request = null;
                if (asset == null && UnityEngine.Application.isEditor)
                {//Debugger
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.Append("Load " + this.assetName + "failed! AssetBundle contains: ");
                    foreach (var it in this.bundle.AssetBundle.GetAllAssetNames())
                        sb.Append(it).Append(", ");
                    Debugger.Warning(sb.ToString());
                }
                // This is true even when the asset came back null and obj stays null, so a failed
                // load still counts as finished.
                return true;
            }
            return false;
        }

        internal object GetLoadedObject()
        {
            return LoadedAsset == null ? null : LoadedAsset.Target;
        }

    }
}

using System;
using System.IO;

namespace Jalledex
{
    /// <summary>
    /// Loads files from StreamingAssets, and assets and levels through the loader that InitLoader
    /// picks: the editor's AssetDatabase, asset bundles, or Resources.
    /// </summary>
    public static class AssetManager
    {
        /// <summary>
        /// Asset paths are relative to Assets/Res in the editor.
        /// </summary>
        public const string ResFolderName = "Res";

        enum Loader { Resources, Editor, AssetBundle }

        static Loader loader = Loader.Resources;

        /// <summary>
        /// Raised each time a level load reports that it has finished.
        /// </summary>
        public static Action OnLevelLoaded;

        public static byte[] LoadBytes(string path)
        {
            string fullPath = Path.Combine(UnityEngine.Application.streamingAssetsPath, path);
            return File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : null;
        }

        public static string LoadAsString(string path)
        {
            byte[] bytes = LoadBytes(path);
            return bytes == null ? null : Util.BytesToString(bytes);
        }

        /// <summary>
        /// The editor loads from the project; a player loads from asset bundles when the config's
        /// "AssetBundle" is true, else from Resources.
        /// </summary>
        public static void InitLoader()
        {
            if (UnityEngine.Application.isEditor)
            {
                loader = Loader.Editor;
            }
            else
            {
                loader = Engine.GetBool("AssetBundle", false) ? Loader.AssetBundle : Loader.Resources;
            }
        }

        public static LoadOperation LoadResourceAsync(string path)
        {
            return LoadResourceAsync(path, typeof(UnityEngine.Object));
        }

        public static LoadOperation LoadResourceAsync(string path, Type type)
        {
            string assetName = Path.GetFileNameWithoutExtension(path);
            switch (loader)
            {
                case Loader.Editor:
                    return new EditorLoadAssetOperation(path, assetName, type);
                case Loader.AssetBundle:
                    return AssetBundleManager.Instance.LoadAssetAsync(path, assetName, type);
                default:
                    return new ResourceLoadOperation(path, assetName, type);
            }
        }

        /// <summary>
        /// An asset that a bundle still holds, or null.
        /// </summary>
        public static object TryGetLoadedAsset(string path, Type type)
        {
            if (loader != Loader.AssetBundle)
            {
                return null;
            }
            return AssetBundleManager.Instance.TryGetLoadedAsset(path, Path.GetFileNameWithoutExtension(path), type);
        }

        public static LoadOperation LoadLevelAsync(string path, bool additive)
        {
            string levelName = Path.GetFileNameWithoutExtension(path);
            if (loader == Loader.Editor)
            {
                return new EditorLoadLevelOperation(path, levelName, additive);
            }
            return new LoadLevelOperation(path, levelName, additive);
        }

        public static void NotifyLevelLoadComplete()
        {
            if (OnLevelLoaded != null)
            {
                OnLevelLoaded();
            }
        }

        public static void Final()
        {
            AssetBundleManager.Instance.UnloadAll();
        }
    }
}

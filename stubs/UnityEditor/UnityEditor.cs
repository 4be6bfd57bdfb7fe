// Stand-in for the two Unity editor classes that Jalledex reaches by reflection (not Unity): assets
// come from StandIn.ProjectAssets, levels load through the SceneManager stand-in.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityEditor
{
	public static class AssetDatabase
	{
		public static UnityEngine.Object LoadAssetAtPath(string assetPath, Type type)
		{
			UnityEngine.Object asset;
			StandIn.ProjectAssets.TryGetValue(assetPath, out asset);
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}

		public static UnityEngine.Object[] LoadAllAssetsAtPath(string assetPath)
		{
			UnityEngine.Object asset;
			return StandIn.ProjectAssets.TryGetValue(assetPath, out asset) ? new[] { asset } : new UnityEngine.Object[0];
		}
	}

	public static class EditorApplication
	{
		public static AsyncOperation LoadLevelAsyncInPlayMode(string path)
		{
			return SceneManager.LoadSceneAsync(path, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadLevelAdditiveAsyncInPlayMode(string path)
		{
			return SceneManager.LoadSceneAsync(path, LoadSceneMode.Additive);
		}
	}
}

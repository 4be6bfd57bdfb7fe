/*
 * Loads an asset in the editor through the editor asset database, found by reflection, at a path
 * built from the resource folder and bundle name. The load finishes on the spot, but the operation
 * only reports done on its third IsDone check.
 */
using System;
using UnityEngine;

namespace Jalledex
{
	public class EditorLoadAssetOperation : LoadOperation
	{
		private Type assetType;
		private byte cnt;

		public EditorLoadAssetOperation (string bundleName, string assetName, Type type) : base (bundleName, assetName)
		{
			assetType = type;
			cnt = 0;
		}

		public override object Asset{
			get {
				string path = "Assets/" + AssetManager.ResFolderName + "/" + AssetBundleName;
				Type at = Util.GetType ("UnityEditor.AssetDatabase", "UnityEditor");
				// Array types go through LoadAllAssetsAtPath, which takes only the path, so the
				// element type is not used.
				if (assetType.IsArray)
					return at.GetMethod ("LoadAllAssetsAtPath", new Type[]{ typeof(string) }).Invoke (null, new object[]{ path });
				else
					return at.GetMethod ("LoadAssetAtPath", new Type[]{ typeof(string), typeof(Type) }).Invoke (null, new object[]{ path, assetType });
			}
		}

		protected override bool IsDone ()
		{
			// The old count is compared before it is incremented, so the calls return false, false
			// and then true.
			return cnt++ > 1;
		}
	}
}

/*
 * Loads an asset asynchronously from Unity's Resources folders, using the bundle name without its
 * extension as the path. IsDone stores the result in asset_ once the request finishes.
 */
using System;
using UnityEngine;

namespace Jalledex
{
    public class ResourceLoadOperation : LoadOperation
    {
		private ResourceRequest request;

		public ResourceLoadOperation (string bundleName, string assetName, Type type) : base (bundleName, assetName)
		{
			string path = AssetBundleName;
			// Only the last dot counts: "ui/icons.png" becomes "ui/icons", and a name with no dot
			// is used as is.
			int index = AssetBundleName.LastIndexOf (".");
			if (index >= 0)
				path = AssetBundleName.Substring (0, index);
			
			request = Resources.LoadAsync (path, type);
		}

		public override bool Update ()
		{
			// Returning false means the caller does not wait for Update; completion comes only
			// through IsDone.
			return false;
		}

		protected override bool IsDone ()
		{
			if (request == null)
				return false;
			
			bool done = request.isDone;
			if (done) {
				asset_ = request.asset;
				if (asset_ == null)
					Debugger.Warning ("ResourceLoadOperation failed:{0}", AssetBundleName);
			}
			return done;
		}

		public override float progress {
			get {
				return request != null ? request.progress : 0f;
			}
		}
    }
}

/*
 * Loads a scene in editor play mode from a path under the resource folder, starting the load at
 * construction. The load starts either through editor methods found by reflection or through a
 * supplied delegate. Update holds the operation pending while the request runs. Once the request
 * finishes, IsDone makes an additive scene active and notifies the asset manager.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Jalledex
{
    public class EditorLoadLevelOperation : LoadOperation
    {
        protected bool isAdditive;
        protected AsyncOperation request;
        protected string path;

        public EditorLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive)
            : base(assetBundleName, levelName)
        {
            // The path is kept because IsDone needs it to make an additive scene active.
            path = "Assets/" + AssetManager.ResFolderName + "/" + assetBundleName;
            this.isAdditive = isAdditive;
            Type at = Util.GetType("UnityEditor.EditorApplication", "UnityEditor");
            if (isAdditive)
            {
                MethodInfo method = at.GetMethod("LoadLevelAdditiveAsyncInPlayMode", new Type[] { typeof(string) });
                // The as cast leaves request null if the call returns something else, and a null
                // request reports progress 0 and is never done.
                request = method.Invoke(null, new object[] { path }) as AsyncOperation;
            }
            else
            {
                MethodInfo method = at.GetMethod("LoadLevelAsyncInPlayMode", new Type[] { typeof(string) });
                request = method.Invoke(null, new object[] { path }) as AsyncOperation;
            }
        }

        /// <summary>
        /// For loads started another way, as a player's LoadLevelOperation does; load gets the
        /// scene's path.
        /// </summary>
        protected EditorLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive, Func<string, AsyncOperation> load)
            : base(assetBundleName, levelName)
        {
            path = "Assets/" + AssetManager.ResFolderName + "/" + assetBundleName;
            this.isAdditive = isAdditive;
            request = load(path);
        }

        public override bool Update()
        {
            // Returns true only while a request exists and is still running; a null or finished
            // request returns false.
            if (request != null && !request.isDone)
            {//to avoid the level initialize is not complete!
                return true;
            }

            return false;
        }

        public override float progress
        {
            get
            {
                if (request != null)
                {
                    return request.progress;
                }
                else
                {
                    return 0;
                }
            }
        }

        protected override bool IsDone()
        {
            if (request == null)
                return false;

            bool done = request.isDone;
            if (done)
            {
                // Only an additive load needs this, because a single-mode load replaces the open
                // scenes and its scene becomes the active one.
                if (isAdditive)
                    Util.SetActiveSceneByPath(path);

                // This runs on every IsDone call after the request finishes, so polling again
                // notifies again.
                AssetManager.NotifyLevelLoadComplete();
            }
            return done;
        }
    }
}

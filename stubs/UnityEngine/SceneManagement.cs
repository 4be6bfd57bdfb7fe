// Stand-in for Unity's UnityEngine.SceneManagement (not Unity): scenes from StandIn.Scenes, loaded
// by name or path, single or additive, one of them active.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal int handle;
		internal string scenePath;

		public string name
		{
			get { return Path.GetFileNameWithoutExtension(scenePath); }
		}

		public string path
		{
			get { return scenePath; }
		}

		public bool isLoaded
		{
			get
			{
				int h = handle;
				return SceneManager.loaded.Exists(s => s.handle == h);
			}
		}

		public bool IsValid()
		{
			return scenePath != null;
		}
	}

	public static class SceneManager
	{
		internal static readonly List<Scene> loaded = new List<Scene>();
		static int active;
		static int nextHandle;

		internal static int Reset()
		{
			loaded.Clear();
			active = ++nextHandle;
			loaded.Add(new Scene { handle = active, scenePath = "" });
			return active;
		}

		public static Scene GetActiveScene()
		{
			return loaded.Find(s => s.handle == active);
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded)
				return false;
			active = scene.handle;
			StandIn.creationScene = active;
			return true;
		}

		public static Scene GetSceneByPath(string scenePath)
		{
			return loaded.Find(s => s.scenePath == scenePath);
		}

		/// <summary>Finds the scene by path or by name; it loads on a later frame. Null, with an
		/// error, when the build has no such scene.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			string path = null;
			foreach (string p in StandIn.Scenes.Keys)
			{
				if (p == sceneName || Path.GetFileNameWithoutExtension(p) == sceneName)
					path = p;
			}
			if (path == null)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			return new AsyncOperation(() => Load(path, mode));
		}

		static void Load(string path, LoadSceneMode mode)
		{
			Scene scene = new Scene { handle = ++nextHandle, scenePath = path };
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in StandIn.objects.ToArray())
				{
					if (go.transform.parent == null && go.sceneHandle != StandIn.DontDestroyScene && !go.isAsset)
						StandIn.DestroyNow(go);
				}
				loaded.Clear();
				active = scene.handle;
			}
			loaded.Add(scene);
			StandIn.creationScene = scene.handle;
			try
			{
				StandIn.Scenes[path]();
			}
			finally
			{
				StandIn.creationScene = active;
			}
		}
	}
}

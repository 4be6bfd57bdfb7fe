// Stand-in only, not part of Unity's API: plays the Unity player for the stand-in. It runs frames,
// clears the scene, delivers pointer clicks and holds what a built game would contain (resources,
// editor assets, asset bundles, scenes, Java classes). Nothing in src/ calls it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class StandIn
	{
		public const float DefaultDeltaTime = 1f / 60f;
		internal const int DontDestroyScene = -1;

		/// <summary>Assets Resources.LoadAsync finds, by path without extension.</summary>
		public static readonly Dictionary<string, Object> ResourceAssets = new Dictionary<string, Object>();
		/// <summary>Assets the editor's AssetDatabase finds, by project path ("Assets/Res/x.prefab").</summary>
		public static readonly Dictionary<string, Object> ProjectAssets = new Dictionary<string, Object>();
		/// <summary>Bundle files AssetBundle.LoadFromFile finds, by file path; each maps asset names to assets.</summary>
		public static readonly Dictionary<string, Dictionary<string, Object>> BundleFiles = new Dictionary<string, Dictionary<string, Object>>();
		/// <summary>Scenes in the build, by path; the action creates the scene's objects.</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		/// <summary>Java classes on the device: class name to static methods.</summary>
		public static readonly Dictionary<string, Dictionary<string, Func<object[], object>>> JavaClasses = new Dictionary<string, Dictionary<string, Func<object[], object>>>();
		/// <summary>Labels drawn by the last OnGUI pass.</summary>
		public static readonly List<string> Labels = new List<string>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
		internal static readonly List<Object> doomed = new List<Object>();
		internal static int creationScene = SceneManager.Reset();
		static float fixedTime;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		public static bool IsPlaying
		{
			get { return Application.isPlaying; }
			set { Application.isPlaying = value; }
		}

		public static bool IsEditor
		{
			get { return Application.isEditor; }
			set { Application.isEditor = value; }
		}

		public static string StreamingAssetsPath
		{
			get { return Application.streamingAssetsPath; }
			set { Application.streamingAssetsPath = value; }
		}

		/// <summary>A game object outside every scene, as a prefab asset is: it gets no messages.</summary>
		public static GameObject Prefab(string name)
		{
			return new GameObject(name, true);
		}

		/// <summary>Animator states come from its controller in Unity; here the host adds them.</summary>
		public static void AddState(Animator animator, string name, float length, bool loop)
		{
			animator.states[Animator.StringToHash(name)] = new KeyValuePair<float, bool>(length, loop);
		}

		/// <summary>One player frame: finished async loads, fixed steps, Start, Update, coroutines,
		/// LateUpdate, OnGUI, then the objects destroyed during the frame.</summary>
		public static void Frame(float deltaTime = DefaultDeltaTime)
		{
			Time.Advance(deltaTime);
			foreach (AsyncOperation op in operations.ToArray())
			{
				if (op.frame < Time.frameCount)
				{
					operations.Remove(op);
					op.Finish();
				}
			}
			foreach (Behaviour b in Live())
			{
				if (!b.started && Runs(b))
				{
					b.started = true;
					Send(b, "Start");
				}
			}
			while (fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				fixedTime += Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
			}
			Broadcast("Update");
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done)
					coroutines.Remove(c);
				else if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
					c.Stop();
				else if (c.Ready)
					c.Step();
			}
			Broadcast("LateUpdate");
			Labels.Clear();
			Broadcast("OnGUI");
			while (doomed.Count > 0)
			{
				Object obj = doomed[0];
				doomed.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		public static void Frames(int count, float deltaTime = DefaultDeltaTime)
		{
			for (int i = 0; i < count; i++)
				Frame(deltaTime);
		}

		/// <summary>A pointer click on the object, sent to the first object up the hierarchy that handles it.</summary>
		public static void Click(GameObject target)
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy)
					return;
				IPointerClickHandler handler = t.GetComponent<IPointerClickHandler>();
				if (handler != null)
				{
					handler.OnPointerClick(new PointerEventData());
					return;
				}
			}
		}

		/// <summary>Destroys every object (with their messages) and forgets every held asset, scene and loaded bundle.</summary>
		public static void Clear()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.transform.parent == null)
					DestroyNow(go);
			}
			coroutines.Clear();
			operations.Clear();
			doomed.Clear();
			Labels.Clear();
			ResourceAssets.Clear();
			ProjectAssets.Clear();
			BundleFiles.Clear();
			Scenes.Clear();
			JavaClasses.Clear();
			AssetBundle.loaded.Clear();
			creationScene = SceneManager.Reset();
		}

		static List<Behaviour> Live()
		{
			List<Behaviour> list = new List<Behaviour>();
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.components)
				{
					if (c is Behaviour)
						list.Add((Behaviour)c);
				}
			}
			return list;
		}

		// Checked again before each message, since an earlier one may disable or destroy it.
		static bool Runs(Behaviour b)
		{
			return b.enabled && b.gameObject.activeInHierarchy && !b.destroyed;
		}

		static void Broadcast(string message)
		{
			foreach (Behaviour b in Live())
			{
				if (b.started && Runs(b))
					Send(b, message);
			}
		}

		/// <summary>Calls the named message, private or inherited; an exception is logged as Unity does.</summary>
		internal static void Send(Component c, string message)
		{
			MethodInfo method;
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(c.GetType(), message);
			if (!messages.TryGetValue(key, out method))
			{
				for (Type t = c.GetType(); method == null && t != typeof(Component); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[key] = method;
			}
			if (method == null)
				return;
			try
			{
				method.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		/// <summary>Awake the first time, then OnEnable when enabled.</summary>
		internal static void Enable(Component c)
		{
			if (!c.awoken)
			{
				c.awoken = true;
				Send(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy)
				Send(c, "OnEnable");
		}

		static void Disable(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null && b.enabled && b.awoken)
					Send(b, "OnDisable");
			}
			foreach (Coroutine co in coroutines)
			{
				if ((object)co.owner != null && co.owner.go == go)
					co.Stop();
			}
		}

		/// <summary>Runs a change, then sends OnEnable or OnDisable to every object whose activity it changed.</summary>
		internal static void ChangeActivity(GameObject go, Action change)
		{
			List<GameObject> tree = new List<GameObject>();
			go.transform.Collect(tree);
			bool[] before = tree.ConvertAll(g => g.activeInHierarchy).ToArray();
			change();
			for (int i = 0; i < tree.Count; i++)
			{
				if (tree[i].activeInHierarchy == before[i])
					continue;
				if (before[i])
					Disable(tree[i]);
				else
					foreach (Component c in tree[i].components.ToArray())
						Enable(c);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				go.transform.Collect(tree);
				foreach (GameObject g in tree)
				{
					if (g.activeInHierarchy)
						Disable(g);
				}
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToArray())
					{
						if (c.awoken)
							Send(c, "OnDestroy");
						c.destroyed = true;
					}
					g.destroyed = true;
					objects.Remove(g);
				}
				if (go.transform.parent != null)
					go.transform.parent.children.Remove(go.transform);
			}
			else if (component != null && !(component is Transform))
			{
				Behaviour b = component as Behaviour;
				if (b != null && b.enabled && b.awoken && component.gameObject.activeInHierarchy)
					Send(b, "OnDisable");
				if (component.awoken)
					Send(component, "OnDestroy");
				component.gameObject.components.Remove(component);
				component.destroyed = true;
			}
			else if (component == null)
			{
				obj.destroyed = true;
			}
		}

		/// <summary>Copies an object; a game object or component comes with its components and children.</summary>
		internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
		{
			GameObject go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (go == null)
			{
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone = CloneTree(go, null);
			clone.name = go.name + "(Clone)";
			if (position.HasValue)
			{
				clone.transform.localPosition = position.Value;
				clone.transform.localRotation = rotation;
			}
			clone.sceneHandle = creationScene;
			ChangeActivity(clone, () => clone.isAsset = false);
			return original is Component ? clone.components[go.components.IndexOf((Component)original)] : clone;
		}

		static GameObject CloneTree(GameObject source, Transform parent)
		{
			GameObject go = new GameObject(source.name, true);
			go.SetActive(source.activeSelf);
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			if (parent != null)
				go.transform.SetParent(parent, false);
			foreach (Component c in source.components)
			{
				if (c is Transform)
					continue;
				Component copy = go.AddInternal(c.GetType());
				for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if ((f.IsPublic || t.Assembly == typeof(Object).Assembly) && !f.IsInitOnly)
							f.SetValue(copy, f.GetValue(c));
					}
				}
				if (c is Behaviour)
					((Behaviour)copy).enabled = ((Behaviour)c).enabled;
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, go.transform);
			return go;
		}
	}
}

// Stand-in for Unity's object model (not Unity): objects, game objects, components and transforms,
// with the messages Unity sends them found by reflection. StandIn plays the Unity player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object exists)
		{
			return exists != null;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)StandIn.Clone(original, null, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)StandIn.Clone(original, position, rotation);
		}

		// The object goes at the end of the current frame.
		public static void Destroy(Object obj)
		{
			if (obj != null)
				StandIn.doomed.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			StandIn.DestroyNow(obj);
		}

		/// <summary>
		/// Unity acts only on a root object or a component on one, and warns otherwise; here the
		/// root of the whole hierarchy is moved to the kept scene instead.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component).gameObject;
			go.transform.root.gameObject.sceneHandle = StandIn.DontDestroyScene;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal int sceneHandle;
		internal bool isAsset;
		bool active = true;
		readonly Transform tr;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool isAsset)
		{
			this.name = name;
			this.isAsset = isAsset;
			sceneHandle = StandIn.creationScene;
			tr = (Transform)AddInternal(typeof(Transform));
			StandIn.objects.Add(this);
		}

		public Transform transform
		{
			get { return tr; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!active || destroyed)
					return false;
				return tr.parent == null ? !isAsset : tr.parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (active != value)
				StandIn.ChangeActivity(this, () => active = value);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponentOfType(type) != null)
			{
				Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because it disallows multiple components of that type");
				return null;
			}
			Component c = AddInternal(type);
			if (activeInHierarchy)
				StandIn.Enable(c);
			return c;
		}

		internal Component AddInternal(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		Component GetComponentOfType(Type type)
		{
			return components.Find(c => type.IsInstanceOfType(c));
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken;
		internal bool started;

		public GameObject gameObject
		{
			get { return go; }
		}

		public Transform transform
		{
			get { return go.transform; }
		}

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (awoken && go.activeInHierarchy)
					StandIn.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// The first step runs at once; the rest run in later frames until the routine ends or the
		// object is destroyed or deactivated.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			StandIn.coroutines.Add(c);
			c.Step();
			return c;
		}
	}

	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 localPosition;
		internal Quaternion localRotation = Quaternion.identity;

		public Transform parent
		{
			get { return parentTransform; }
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		/// <summary>
		/// No scale is kept, so a world position is just the parent's position plus the rotated
		/// local one, unlike Unity, where the parent's scale also applies.
		/// </summary>
		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition; }
			set { localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public void SetParent(Transform newParent)
		{
			SetParent(newParent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if ((object)newParent == parentTransform)
				return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			int scene = root.gameObject.sceneHandle;
			StandIn.ChangeActivity(gameObject, () =>
			{
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = newParent;
				if (newParent != null)
					newParent.children.Add(this);
				else
					gameObject.sceneHandle = scene;
			});
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
		}

		internal void Collect(List<GameObject> list)
		{
			list.Add(gameObject);
			foreach (Transform child in children)
				child.Collect(list);
		}
	}
}

// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, ScriptableObject and the inspector attributes): plain, single-threaded
// objects with the Unity semantics the game relies on. The lifecycle calls (Awake, OnEnable,
// Start, Update ...) and the frame loop live in Player.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_bDestroyed;
		internal bool m_bDestroyPending;
		string m_pName = string.Empty;

		public virtual string name { get { return m_pName; } set { m_pName = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.m_bDestroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) { return IsNull(a) && IsNull(b); }
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }

		public override int GetHashCode() { return base.GetHashCode(); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		/// <summary>Takes effect at the end of the frame, as in Unity.</summary>
		public static void Destroy(Object obj) { Player.DestroyLater(obj); }

		/// <summary>Takes effect at the end of the frame in which t seconds of game time have passed.</summary>
		public static void Destroy(Object obj, float t) { Player.DestroyAfter(obj, t); }

		public static void DestroyObject(Object obj) { Destroy(obj); }

		/// <summary>
		/// This stub marks the root of the object's hierarchy even when the object is a child.
		/// Unity keeps only root objects and warns for a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) { go.transform.root.gameObject.m_bKeepOnLoad = true; }
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		/// <summary>
		/// Anything other than a GameObject is cast to Component here, so a ScriptableObject throws
		/// InvalidCastException in this stub, while Unity clones it.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) { return Prefab.Clone(go, go.name + "(Clone)"); }
			Component c = (Component)original;
			GameObject copy = Prefab.Clone(c.gameObject, c.gameObject.name + "(Clone)");
			return copy.GetComponent(c.GetType());
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_pComponents = new List<Component>();
		internal bool m_bActiveSelf = true;
		/// <summary>Part of a prefab asset (or a scene object still being built): no lifecycle.</summary>
		internal bool m_bAsset;
		internal bool m_bKeepOnLoad;
		readonly Transform m_pTransform;

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			base.name = name;
			m_bAsset = asset;
			m_pTransform = new Transform();
			m_pTransform.m_pGameObject = this;
			m_pComponents.Add(m_pTransform);
			if (!asset) { Player.AddRoot(this); }
		}

		public Transform transform { get { return m_pTransform; } }

		public bool activeSelf { get { return m_bActiveSelf; } }

		public bool activeInHierarchy
		{
			get { return m_bActiveSelf && (m_pTransform.m_pParent == null || m_pTransform.m_pParent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_bActiveSelf == value) { return; }
			bool before = activeInHierarchy;
			m_bActiveSelf = value;
			Player.ActiveChanged(this, before);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_pComponents)
			{
				if (type.IsInstanceOfType(c) && !c.m_bDestroyed) { return c; }
			}
			return null;
		}

		public T[] GetComponents<T>() { return m_pComponents.Where(c => c is T && !c.m_bDestroyed).Cast<T>().ToArray(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			foreach (GameObject go in m_pTransform.Walk())
			{
				if (includeInactive || go.activeInHierarchy) { list.AddRange(go.GetComponents<T>()); }
			}
			return list.ToArray();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_pGameObject = this;
			m_pComponents.Add(c);
			Player.ComponentAdded(c);
			return c;
		}

		/// <summary>
		/// Finds an active object by name, or by a path ("Panel/Label" ends anywhere in the
		/// hierarchy; "/UI Root/Panel" starts at a root).
		/// </summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject root in Player.Roots)
			{
				foreach (GameObject go in root.transform.Walk())
				{
					if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) { continue; }
					Transform t = go.transform;
					int i = parts.Length - 1;
					while (i > 0 && t.m_pParent != null && t.m_pParent.name == parts[i - 1]) { t = t.m_pParent; i--; }
					if (i == 0 && (!name.StartsWith("/") || t.m_pParent == null)) { return go; }
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject m_pGameObject;
		internal bool m_bAwoken, m_bStarted, m_bOnEnabled;

		public GameObject gameObject { get { return m_pGameObject; } }

		public Transform transform { get { return m_pGameObject == null ? null : m_pGameObject.transform; } }

		public override string name
		{
			get { return m_pGameObject == null ? base.name : m_pGameObject.name; }
			set { if (m_pGameObject == null) { base.name = value; } else { m_pGameObject.name = value; } }
		}

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		internal bool m_bEnabled = true;

		public bool enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value) { return; }
				m_bEnabled = value;
				Player.EnabledChanged(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine); }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_pParent;
		internal readonly List<Transform> m_pChildren = new List<Transform>();

		public Vector3 localPosition { get; set; }

		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return m_pParent; } set { SetParent(value); } }

		public Transform root { get { return m_pParent == null ? this : m_pParent.root; } }

		public int childCount { get { return m_pChildren.Count; } }

		public Transform GetChild(int index) { return m_pChildren[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }

		/// <summary>
		/// worldPositionStays is ignored: localPosition and localScale stay unchanged. Unity, given
		/// true, recomputes them so the world position, rotation and scale are kept.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_pParent) { return; }
			GameObject go = gameObject;
			bool before = go.activeInHierarchy;
			if (m_pParent != null) { m_pParent.m_pChildren.Remove(this); } else { Player.RemoveRoot(go); }
			m_pParent = p;
			if (p != null)
			{
				p.m_pChildren.Add(this);
				if (go.m_bAsset && !p.gameObject.m_bAsset) { Player.MarkPlaced(go); }
			}
			else if (!go.m_bAsset)
			{
				Player.AddRoot(go);
			}
			if (!go.m_bAsset) { Player.ActiveChanged(go, before); }
		}

		/// <summary>Finds a descendant by a relative path ("Panel/Label"), inactive ones included.</summary>
		public Transform Find(string path)
		{
			Transform cur = this;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) { continue; }
				cur = cur.m_pChildren.FirstOrDefault(c => c.name == part && !c.m_bDestroyed);
				if (cur == null) { return null; }
			}
			return cur;
		}

		public IEnumerator GetEnumerator() { return m_pChildren.ToList().GetEnumerator(); }

		/// <summary>This object and all below it, depth first.</summary>
		internal IEnumerable<GameObject> Walk()
		{
			yield return gameObject;
			foreach (Transform c in m_pChildren.ToList())
			{
				foreach (GameObject g in c.Walk()) { yield return g; }
			}
		}

		public string GetPath() { return m_pParent == null ? name : m_pParent.GetPath() + "/" + name; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		/// <summary>
		/// This stub drops both bounds; Unity's RangeAttribute keeps them as its min and max
		/// fields.
		/// </summary>
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}

// Stand-in for Unity's Resources and the prefab assets it loads. Resources.Load(path) looks in the
// game's Resources folder (beside the game's assembly) for path plus an extension: .prefab and
// .asset files are JSON (below), .png/.jpg give a Texture2D, .wav/.ogg/.mp3 an AudioClip,
// .ttf/.otf a Font; a missing file gives null, as in Unity.
//
// A prefab is JSON: an object has a name (the root takes the file name), active (default true),
// components (type names), fields (values for its components' serialized fields: a string,
// number, bool, enum name, the length of an array, or for a GameObject/Transform/Component field
// the path of an object in the prefab) and children. After building, each
// serialized field of a component whose type is GameObject, Transform or a Component and that is
// still null is bound to the object of that name (below the component's object first, then
// anywhere in the prefab); a game component's field may also take a component of its type on the
// same object or an ancestor; failing both it gets a new child named after the field carrying
// that component (array elements: Name0, Name1 ...). Texture, Texture2D, AudioClip, Font and
// Material fields get a blank placeholder named after the field. An .asset file is a JSON object
// of field name to value for the ScriptableObject type named like the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> s_pCache = new Dictionary<string, Object>();

		/// <summary>The game's Resources folder.</summary>
		internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path)
		{
			if (s_pCache.TryGetValue(path, out Object cached)) { return cached; }
			Object loaded = null;
			foreach (string ext in new[] { ".prefab", ".asset", ".png", ".jpg", ".wav", ".ogg", ".mp3", ".ttf", ".otf" })
			{
				string file = Path.Combine(Root, path + ext);
				if (!File.Exists(file)) { continue; }
				string name = Path.GetFileName(path);
				switch (ext)
				{
					case ".prefab":
						GameObject go = Prefab.Build(File.ReadAllText(file), name);
						Prefab.Wire(go);
						loaded = go;
						break;
					case ".asset":
						loaded = Prefab.LoadAsset(File.ReadAllText(file), name);
						break;
					case ".png":
					case ".jpg":
						var tex = new Texture2D(0, 0);
						tex.LoadImage(File.ReadAllBytes(file));
						tex.name = name;
						loaded = tex;
						break;
					case ".ttf":
					case ".otf":
						loaded = new Font(name);
						break;
					default:
						loaded = new AudioClip(name);
						break;
				}
				break;
			}
			if (loaded != null) { s_pCache[path] = loaded; }
			return loaded;
		}

		public static void UnloadUnusedAssets() { }
	}

	/// <summary>Builds, wires, places and clones object hierarchies (prefabs and scene objects).</summary>
	public static class Prefab
	{
		static Dictionary<string, Type> s_pTypes = new Dictionary<string, Type>();

		/// <summary>A component or asset type by its name or full name, from every loaded assembly.</summary>
		public static Type FindType(string name)
		{
			if (s_pTypes.TryGetValue(name, out Type t)) { return t; }
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				types = types.Where(x => typeof(Object).IsAssignableFrom(x)).ToArray();
				t = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name && !x.IsNested);
				if (t != null) { break; }
			}
			if (t == null) { throw new ArgumentException("no type named " + name); }
			s_pTypes[name] = t;
			return t;
		}

		/// <summary>Builds a hierarchy from prefab JSON; it stays an asset (no lifecycle) until placed.</summary>
		public static GameObject Build(string json, string name)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
			{
				var paths = new List<Action<GameObject>>();
				GameObject root = BuildObject(doc.RootElement, name, null, paths);
				foreach (Action<GameObject> bind in paths) { bind(root); }
				return root;
			}
		}

		static GameObject BuildObject(JsonElement e, string name, Transform parent, List<Action<GameObject>> paths)
		{
			if (e.TryGetProperty("name", out JsonElement n)) { name = n.GetString(); }
			var go = new GameObject(name, true);
			if (parent != null) { go.transform.SetParent(parent); }
			if (e.TryGetProperty("active", out JsonElement a)) { go.m_bActiveSelf = a.GetBoolean(); }
			if (e.TryGetProperty("components", out JsonElement comps))
			{
				foreach (JsonElement c in comps.EnumerateArray())
				{
					Type t = FindType(c.GetString());
					if (go.GetComponent(t) == null || go.GetComponent(t).GetType() != t) { go.AddComponent(t); }
				}
			}
			if (e.TryGetProperty("fields", out JsonElement fields))
			{
				foreach (JsonProperty f in fields.EnumerateObject()) { SetField(go, f.Name, f.Value, paths); }
			}
			if (e.TryGetProperty("children", out JsonElement children))
			{
				foreach (JsonElement c in children.EnumerateArray()) { BuildObject(c, "GameObject", go.transform, paths); }
			}
			return go;
		}

		static void SetField(GameObject go, string field, JsonElement value, List<Action<GameObject>> paths)
		{
			foreach (Component c in go.m_pComponents)
			{
				FieldInfo fi = SerializedFields(c.GetType()).FirstOrDefault(f => f.Name == field);
				if (fi == null) { continue; }
				if (IsReferenceType(fi.FieldType) && !IsPlaceholderType(fi.FieldType))
				{
					string path = value.GetString();
					paths.Add(root =>
					{
						fi.SetValue(c, Reference(root.transform.Find(path).gameObject, fi.FieldType));
					});
					return;
				}
				fi.SetValue(c, Convert(value, fi.FieldType));
				return;
			}
			throw new ArgumentException("no component of " + go.name + " has a serialized field " + field);
		}

		static object Convert(JsonElement v, Type type)
		{
			if (type.IsArray) { return Array.CreateInstance(type.GetElementType(), v.GetInt32()); }
			if (type == typeof(string)) { return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(); }
			if (type == typeof(bool)) { return v.GetBoolean(); }
			if (type.IsEnum) { return Enum.Parse(type, v.GetString()); }
			if (type == typeof(int)) { return v.GetInt32(); }
			if (type == typeof(float)) { return v.GetSingle(); }
			if (type == typeof(double)) { return v.GetDouble(); }
			if (type == typeof(long)) { return v.GetInt64(); }
			if (type == typeof(Vector4))
			{
				float[] f = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
				return new Vector4(f[0], f[1], f[2], f[3]);
			}
			throw new ArgumentException("cannot set a field of type " + type);
		}

		/// <summary>Fields that Unity serializes: public or [SerializeField], not static, not readonly.</summary>
		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) { continue; }
					if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) { yield return f; }
				}
			}
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);
		}

		static bool IsPlaceholderType(Type t)
		{
			return t == typeof(Texture) || t == typeof(Texture2D) || t == typeof(AudioClip) || t == typeof(Font) || t == typeof(Material);
		}

		static bool IsReferenceType(Type t)
		{
			return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || IsPlaceholderType(t);
		}

		/// <summary>Binds the still-null reference fields of every component in the hierarchy (see the file's top).</summary>
		public static void Wire(GameObject root)
		{
			var queue = new Queue<GameObject>(root.transform.Walk());
			while (queue.Count > 0)
			{
				GameObject go = queue.Dequeue();
				foreach (Component c in go.m_pComponents.ToList())
				{
					foreach (FieldInfo f in SerializedFields(c.GetType()))
					{
						if (f.GetCustomAttribute<HideInInspector>() != null) { continue; }
						Type ft = f.FieldType;
						if (ft.IsArray && IsReferenceType(ft.GetElementType()))
						{
							var arr = (Array)f.GetValue(c);
							if (arr == null) { continue; }
							for (int i = 0; i < arr.Length; i++)
							{
								if (arr.GetValue(i) == null) { arr.SetValue(Bind(c, f.Name + i, ft.GetElementType(), false, root, queue), i); }
							}
						}
						else if (IsReferenceType(ft) && (Object)f.GetValue(c) == null)
						{
							f.SetValue(c, Bind(c, f.Name, ft, true, root, queue));
						}
					}
				}
			}
		}

		static object Bind(Component owner, string name, Type type, bool allowAncestor, GameObject root, Queue<GameObject> queue)
		{
			if (IsPlaceholderType(type))
			{
				if (type == typeof(AudioClip)) { return new AudioClip(name); }
				if (type == typeof(Font)) { return new Font(name); }
				if (type == typeof(Material)) { return new Material(name); }
				return new Texture2D(0, 0) { name = name };
			}
			GameObject target = Named(owner.gameObject, name) ?? Named(root, name);
			if (target == null && allowAncestor && type.Assembly != typeof(Object).Assembly && type != typeof(GameObject))
			{
				for (Transform t = owner.transform; t != null; t = t.m_pParent)
				{
					Component found = t.gameObject.GetComponent(type);
					if (found != null) { return found; }
				}
			}
			if (target == null)
			{
				if (Depth(owner.transform) > 12) { return null; }
				target = new GameObject(name, owner.gameObject.m_bAsset);
				target.transform.SetParent(owner.transform);
				if (!owner.gameObject.m_bAsset) { Player.MarkPlaced(target); }
				queue.Enqueue(target);
			}
			return Reference(target, type);
		}

		/// <summary>What a field of this type holds for the object: the object, its transform, or its component of that type (added when missing).</summary>
		static object Reference(GameObject target, Type type)
		{
			if (type == typeof(GameObject)) { return target; }
			if (type == typeof(Transform)) { return target.transform; }
			return target.GetComponent(type) ?? target.AddComponent(type);
		}

		static int Depth(Transform t) { return t.m_pParent == null ? 0 : 1 + Depth(t.m_pParent); }

		static GameObject Named(GameObject top, string name)
		{
			foreach (GameObject g in top.transform.Walk().Skip(1))
			{
				if (g.name == name) { return g; }
			}
			return null;
		}

		/// <summary>Makes a built hierarchy a live scene root and runs Awake/OnEnable on its active objects.</summary>
		public static GameObject Place(GameObject root)
		{
			Player.AddRoot(root);
			Player.MarkPlaced(root);
			Player.ActiveChanged(root, false);
			return root;
		}

		/// <summary>
		/// Instantiate: copies the hierarchy with its serialized fields (all fields of stand-in
		/// components), pointing references inside the copy at the copy's own objects.
		/// </summary>
		internal static GameObject Clone(GameObject original, string newName)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CloneObject(original, null, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
			{
				if (pair.Key is Component src && !(src is Transform)) { CopyFields(src, (Component)pair.Value, map); }
			}
			copy.name = newName;
			return Place(copy);
		}

		static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, true);
			go.m_bActiveSelf = src.m_bActiveSelf;
			if (parent != null) { go.transform.SetParent(parent); }
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localScale = src.transform.localScale;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.m_pComponents)
			{
				if (c is Transform || c.m_bDestroyed) { continue; }
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_pGameObject = go;
				go.m_pComponents.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform.m_pChildren)
			{
				if (!child.m_bDestroyed) { CloneObject(child.gameObject, go.transform, map); }
			}
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour b) { ((Behaviour)dst).m_bEnabled = b.m_bEnabled; }
			bool stand_in = src.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);
					if (!(serialized || stand_in && t.Assembly == typeof(Object).Assembly)) { continue; }
					if (!stand_in && !Serializable(f.FieldType)) { continue; }
					f.SetValue(dst, Remap(f.GetValue(src), map));
				}
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) { return Serializable(t.GetElementType()); }
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { return Serializable(t.GetGenericArguments()[0]); }
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| t.IsValueType && t.Namespace == "UnityEngine" || t.GetCustomAttribute<SerializableAttribute>() != null && !typeof(Delegate).IsAssignableFrom(t);
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) { return map.TryGetValue(o, out Object n) ? n : o; }
			if (v is Array arr)
			{
				var copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++) { copy.SetValue(Remap(arr.GetValue(i), map), i); }
				return copy;
			}
			if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object x in list) { copy.Add(Remap(x, map)); }
				return copy;
			}
			return v;
		}

		/// <summary>A ScriptableObject of the type named like the asset, its fields set from the JSON.</summary>
		internal static Object LoadAsset(string json, string name)
		{
			Type t = FindType(name);
			var asset = (Object)Activator.CreateInstance(t, true);
			asset.name = name;
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					FieldInfo fi = SerializedFields(t).First(f => f.Name == p.Name);
					fi.SetValue(asset, Convert(p.Value, fi.FieldType));
				}
			}
			return asset;
		}
	}
}

// Stand-in for the Unity engine: the base object with its null rules, Instantiate, Destroy and the object searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's base Object: each instance takes an ID from a shared counter, and a null
	/// reference or one marked destroyed compares equal to null and tests false. Instantiate of a
	/// GameObject or Component copies its whole hierarchy and records each original-to-copy pair in
	/// a map. SerializedFields then copies the serialized fields, turning references into that
	/// hierarchy into references to the copies, and the host adds the clone to the scene. Destroy,
	/// DestroyImmediate and the searches hand their work to EngineHost.
	/// </summary>
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int nextInstanceID;
		int instanceID = ++nextInstanceID;
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return instanceID; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if(aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			if(other == null)
				return IsNull(this);
			Object o = other as Object;
			return !ReferenceEquals(o, null) && this == o;
		}

		public override int GetHashCode() { return instanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Instantiate ------------------------------------------------------------------------------------------

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, parent, position, rotation); }
		public static Object Instantiate(Object original) { return Clone(original, null, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, position, rotation); }

		static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if(original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
			if(sourceObject == null)
			{
				// This is a shallow field-by-field copy, so a reference field in the copy points
				// at the same instance as the original; Unity copies serialized data when it
				// instantiates such an object, so nested serializable class instances are not
				// shared there.
				Object copy = (Object)original.MemberwiseClone();
				copy.instanceID = ++nextInstanceID;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneHierarchy(sourceObject, map);
			clone.name = sourceObject.name + "(Clone)";
			foreach(var pair in map)
			{
				Component from = pair.Key as Component;
				if(from != null && !(from is Transform))
					SerializedFields.CopyFields(from, (Component)pair.Value, map);
			}
			if(parent != null)
				clone.transform.SetParent(parent, false);
			if(position.HasValue)
				clone.transform.position = position.Value;
			if(rotation.HasValue)
				clone.transform.rotation = rotation.Value;
			EngineHost.AddToScene(clone);
			return map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.SetActiveSilently(source.activeSelf);
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.hideFlags = source.hideFlags;
			map[source] = copy;
			Transform st = source.transform, ct = copy.transform;
			map[st] = ct;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			foreach(Component c in source.components)
			{
				if(c is Transform)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				SerializedFields.FillDefaults(cc);
				copy.Attach(cc);
				Behaviour b = c as Behaviour;
				if(b != null)
					((Behaviour)cc).SetEnabledSilently(b.enabled);
				map[c] = cc;
			}
			foreach(Transform child in st.children)
				CloneHierarchy(child.gameObject, map).transform.SetParentRaw(ct);
			return copy;
		}

		// Destroy ----------------------------------------------------------------------------------------------

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if(obj == null)
				return;
			EngineHost.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// allowDestroyingAssets is ignored in this stub; Unity refuses to destroy an asset unless
		/// it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if(obj == null)
				return;
			EngineHost.DestroyNow(obj);
		}

		/// <summary>
		/// This marks the root of any GameObject, or of any component's GameObject, that is passed
		/// in; Unity acts only on a root GameObject or a component on one and gives a warning for
		/// others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if(go != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		// Searches ---------------------------------------------------------------------------------------------

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type)
		{
			foreach(Object o in EngineHost.LiveObjects(type))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach(Object o in EngineHost.LiveObjects(typeof(T)))
				list.Add((T)o);
			return list.ToArray();
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>(EngineHost.LiveObjects(type));
			Array array = Array.CreateInstance(type, list.Count);
			for(int i = 0; i < list.Count; i++)
				array.SetValue(list[i], i);
			return (Object[])array;
		}
	}

	/// <summary>Copies what Unity would serialize from one component to its clone, remapping references into the cloned hierarchy.</summary>
	static class SerializedFields
	{
		const int MaxDepth = 10;

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for(Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(!IsSerialized(f))
						continue;
					object value;
					if(TryCopy(f.GetValue(from), map, 0, out value))
						f.SetValue(to, value);
				}
			}
		}

		/// <summary>As the engine's serializer does for a new component: null serialized strings, arrays (not of object, which the engine does not serialize), lists and serializable classes become empty values.</summary>
		internal static void FillDefaults(object target, int depth = 0)
		{
			if(depth > 7)
				return;
			for(Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(!IsSerialized(f) || f.GetValue(target) != null)
						continue;
					Type type = f.FieldType;
					object value = null;
					if(type == typeof(string))
						value = "";
					else if(type.IsArray && type.GetArrayRank() == 1 && type.GetElementType() != typeof(object))
						value = Array.CreateInstance(type.GetElementType(), 0);
					else if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
						value = Activator.CreateInstance(type);
					else if(type.IsClass && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) && !type.IsAbstract
						&& type.IsSerializable && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					{
						value = Activator.CreateInstance(type, true);
						FillDefaults(value, depth + 1);
					}
					if(value != null)
						f.SetValue(target, value);
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if(f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if(value == null)
				return true;
			Object unityObject = value as Object;
			if(!ReferenceEquals(unityObject, null))
			{
				Object mapped;
				if(map.TryGetValue(unityObject, out mapped))
					copy = mapped;
				return true;
			}
			Type type = value.GetType();
			if(type.IsPrimitive || type.IsEnum || value is string || type.IsValueType)
				return true;
			if(value is Delegate || depth >= MaxDepth)
				return false;
			if(type.IsArray)
			{
				Array source = (Array)value;
				Array array = Array.CreateInstance(type.GetElementType(), source.Length);
				for(int i = 0; i < source.Length; i++)
				{
					object element;
					if(TryCopy(source.GetValue(i), map, depth + 1, out element))
						array.SetValue(element, i);
				}
				copy = array;
				return true;
			}
			if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach(object item in (IList)value)
				{
					object element;
					list.Add(TryCopy(item, map, depth + 1, out element) ? element : null);
				}
				copy = list;
				return true;
			}
			if(!type.IsSerializable && type.Assembly != typeof(Object).Assembly)
				return false;
			object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			bool engineType = type.Assembly == typeof(Object).Assembly;
			for(Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(f.IsLiteral || (!engineType && !IsSerialized(f)))
						continue;
					object element;
					if(TryCopy(f.GetValue(value), map, depth + 1, out element))
						f.SetValue(instance, element);
				}
			}
			copy = instance;
			return true;
		}
	}
}

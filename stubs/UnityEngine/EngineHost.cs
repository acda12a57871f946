// Stand-in for the Unity engine: the host's part. It runs the frames (messages, coroutines, Invoke, deferred
// destroys), loads scenes and keeps the registered resources. The start program and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static string pendingScene;
		static AsyncOperation pendingOperation;

		/// <summary>The scene names in build order: Application.LoadLevel(int) and loadedLevel map through it.</summary>
		public static readonly List<string> BuildScenes = new List<string>();
		/// <summary>Exceptions thrown by messages and coroutines; the host logs them and goes on, as Unity does.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static bool QuitRequested { get; internal set; }

		/// <summary>Code that builds a scene's objects when that scene loads; a scene with none loads empty.</summary>
		public static void RegisterScene(string name, Action build) { sceneBuilders[name] = build; }

		/// <summary>Makes an object loadable with Resources.Load(path). A GameObject becomes a prefab: out of the scene, with no messages.</summary>
		public static void RegisterResource(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if(go != null)
				MakePrefab(go);
			resources[path] = asset;
		}

		/// <summary>Turns a GameObject and its children into a prefab asset: out of the scene, with no messages; Instantiate clones it into the scene.</summary>
		public static GameObject MakePrefab(GameObject go)
		{
			foreach(GameObject o in Subtree(go))
			{
				o.isAsset = true;
				o.inScene = false;
				sceneObjects.Remove(o);
			}
			return go;
		}

		internal static Object GetResource(string path)
		{
			Object asset;
			return resources.TryGetValue(path, out asset) && asset != null ? asset : null;
		}

		public static void SetDataPaths(string dataPath, string persistentDataPath)
		{
			Application.dataPath = dataPath;
			Application.persistentDataPath = persistentDataPath;
		}

		/// <summary>Destroys every object and clears the clock, input, queues and registrations.</summary>
		public static void Reset()
		{
			foreach(GameObject go in sceneObjects.ToArray())
			{
				if(go.transform.parent == null)
					DestroyNow(go);
			}
			sceneObjects.Clear();
			destroyQueue.Clear();
			resources.Clear();
			sceneBuilders.Clear();
			BuildScenes.Clear();
			Exceptions.Clear();
			Coroutines.Clear();
			pendingScene = null;
			pendingOperation = null;
			QuitRequested = false;
			Application.loadedLevelName = "";
			Time.Reset();
			Input.Reset();
		}

		// Frames -----------------------------------------------------------------------------------------------

		public static void RunFrames(int count, float deltaTime = 1f / 30f)
		{
			for(int i = 0; i < count && !QuitRequested; i++)
				Frame(deltaTime);
		}

		/// <summary>Runs frames until the condition holds; false when maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = 1f / 30f)
		{
			for(int i = 0; i < maxFrames; i++)
			{
				if(condition())
					return true;
				Frame(deltaTime);
			}
			return condition();
		}

		/// <summary>
		/// FixedUpdate and the physics step run exactly once per frame here, with the frame's
		/// deltaTime, while Unity runs them zero or more times per frame on its fixed timestep.
		/// </summary>
		public static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);
			RunStarts();
			Broadcast("FixedUpdate");
			Physics.Step();
			Broadcast("Update");
			Coroutines.RunFramePhase();
			Broadcast("LateUpdate");
			Coroutines.RunEndOfFrame();
			ProcessDestroys();
			Input.EndFrame();
			if(pendingOperation != null)
				AdvanceLoad();
		}

		static void RunStarts()
		{
			for(int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach(Component c in ActiveComponents())
				{
					if(c.started || !c.awoken || !c.ReceivesUpdates)
						continue;
					c.started = true;
					any = true;
					Messages.CallLifecycle(c, "Start");
				}
				if(!any)
					return;
			}
		}

		static void Broadcast(string message)
		{
			foreach(Component c in ActiveComponents())
			{
				if(c.started && c.ReceivesUpdates && !c.destroyed && c.owner.activeInHierarchy)
					Messages.CallLifecycle(c, message);
			}
		}

		static List<Component> ActiveComponents()
		{
			var list = new List<Component>();
			foreach(GameObject go in sceneObjects.ToArray())
			{
				if(!go.destroyed && go.activeInHierarchy)
					list.AddRange(go.components);
			}
			return list;
		}

		internal static IEnumerable<GameObject> SceneObjects() { return sceneObjects.ToArray(); }

		internal static IEnumerable<Object> LiveObjects(Type type)
		{
			foreach(GameObject go in sceneObjects.ToArray())
			{
				if(go.destroyed || !go.activeInHierarchy)
					continue;
				if(type.IsInstanceOfType(go))
					yield return go;
				foreach(Component c in go.components.ToArray())
				{
					if(!c.destroyed && type.IsInstanceOfType(c))
						yield return c;
				}
			}
		}

		static IEnumerable<GameObject> Subtree(GameObject root)
		{
			yield return root;
			foreach(Transform child in root.transform.children.ToArray())
			{
				foreach(GameObject go in Subtree(child.gameObject))
					yield return go;
			}
		}

		// Lifecycle --------------------------------------------------------------------------------------------

		internal static void AddToScene(GameObject root)
		{
			Transform parent = root.transform.parent;
			if(parent != null && parent.gameObject.isAsset)
			{
				foreach(GameObject go in Subtree(root))
					go.isAsset = true;
				return;
			}
			foreach(GameObject go in Subtree(root))
			{
				go.inScene = true;
				sceneObjects.Add(go);
			}
			if(root.activeInHierarchy)
				Activate(root);
		}

		internal static void ComponentAdded(Component c)
		{
			GameObject go = c.owner;
			if(!go.inScene || !go.activeInHierarchy)
				return;
			Awaken(c);
		}

		static void Awaken(Component c)
		{
			if(!c.awoken)
			{
				c.awoken = true;
				Messages.CallLifecycle(c, "Awake");
			}
			if(c.ReceivesUpdates && !c.enableSent && !c.destroyed && c.owner.activeInHierarchy)
			{
				c.enableSent = true;
				Messages.CallLifecycle(c, "OnEnable");
			}
		}

		static void Activate(GameObject root)
		{
			foreach(GameObject go in Subtree(root))
			{
				if(!go.activeInHierarchy)
					continue;
				foreach(Component c in go.components.ToArray())
				{
					if(!c.destroyed)
						Awaken(c);
				}
			}
		}

		static void Deactivate(GameObject root)
		{
			foreach(GameObject go in Subtree(root))
			{
				foreach(Component c in go.components.ToArray())
					Disable(c);
			}
		}

		static void Disable(Component c)
		{
			if(c.enableSent)
			{
				c.enableSent = false;
				Messages.CallLifecycle(c, "OnDisable");
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if(mb != null)
				Coroutines.Stop(mb, co => true);
		}

		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			if(!go.inScene || go.destroyed)
				return;
			bool now = go.activeInHierarchy;
			if(now == wasActive)
				return;
			if(now)
				Activate(go);
			else
				Deactivate(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if(b.owner == null || !b.owner.inScene || !b.owner.activeInHierarchy || b.destroyed)
				return;
			if(b.enabled)
				Awaken(b);
			else if(b.enableSent)
			{
				b.enableSent = false;
				Messages.CallLifecycle(b, "OnDisable");
			}
		}

		// Destroy ----------------------------------------------------------------------------------------------

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void ProcessDestroys()
		{
			var due = destroyQueue.Where(p => p.Value <= Time.time).ToList();
			destroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach(var pair in due)
				DestroyNow(pair.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if(obj == null)
				return;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if(go != null)
			{
				List<GameObject> all = Subtree(go).ToList();
				foreach(GameObject o in all)
				{
					foreach(Component c in o.components.ToArray())
						Disable(c);
				}
				foreach(GameObject o in all)
				{
					foreach(Component c in o.components.ToArray())
						Remove(c);
					o.destroyed = true;
					sceneObjects.Remove(o);
				}
				go.transform.SetParentRaw(null);
			}
			else if(component != null)
			{
				if(component is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted.");
					return;
				}
				Disable(component);
				Remove(component);
				component.owner.components.Remove(component);
			}
			else
				obj.destroyed = true;
		}

		static void Remove(Component c)
		{
			if(c.awoken)
				Messages.CallLifecycle(c, "OnDestroy");
			MonoBehaviour mb = c as MonoBehaviour;
			if(mb != null)
			{
				Coroutines.Stop(mb, co => true);
				Coroutines.CancelInvoke(mb, null);
			}
			c.destroyed = true;
		}

		// Scenes -----------------------------------------------------------------------------------------------

		internal static AsyncOperation LoadScene(string name, bool async)
		{
			var operation = new AsyncOperation();
			// A synchronous load is performed at once here, whereas Unity completes it only in the
			// next frame, so in Unity the old scene's objects stay for the rest of the current
			// frame.
			if(!async)
			{
				PerformLoad(name);
				operation.Complete();
				return operation;
			}
			pendingScene = name;
			pendingOperation = operation;
			return operation;
		}

		internal static string SceneName(int index)
		{
			return index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : "";
		}

		static void AdvanceLoad()
		{
			AsyncOperation op = pendingOperation;
			if(op.progress < 0.9f)
			{
				// The progress here climbs in steps of 0.3 per frame, capped at 0.9, and does not
				// follow any real loading work as it does in Unity.
				op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
				return;
			}
			if(!op.allowSceneActivation)
				return;
			string name = pendingScene;
			pendingOperation = null;
			pendingScene = null;
			PerformLoad(name);
			op.Complete();
		}

		static void PerformLoad(string name)
		{
			foreach(GameObject go in sceneObjects.ToArray())
			{
				if(!go.destroyed && go.transform.parent == null && !go.keepOnLoad)
					DestroyNow(go);
			}
			Application.loadedLevelName = name;
			// A name with no registered builder still loads here and leaves the scene empty,
			// whereas Unity logs an error and loads nothing for a scene that is not in the build
			// settings.
			Action build;
			if(sceneBuilders.TryGetValue(name, out build))
				build();
		}
	}

	/// <summary>Finds and calls methods by name on components, as the engine's messages do (any access, most-derived first).</summary>
	static class Messages
	{
		static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		internal static MethodInfo Find(Type type, string name, bool withArgument)
		{
			string key = type.AssemblyQualifiedName + ":" + name + ":" + withArgument;
			MethodInfo found;
			if(cache.TryGetValue(key, out found))
				return found;
			for(Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
			{
				foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int count = m.GetParameters().Length;
					if(count == 0 || (withArgument && count == 1))
					{
						if(found == null || count == 1)
							found = m;
					}
				}
			}
			cache[key] = found;
			return found;
		}

		internal static object Invoke(Component target, string name, object argument, bool withArgument)
		{
			MethodInfo m = Find(target.GetType(), name, withArgument);
			if(m == null)
				return null;
			return Call(target, m, argument);
		}

		static object Call(Component target, MethodInfo m, object argument)
		{
			try
			{
				ParameterInfo[] parameters = m.GetParameters();
				object[] args = parameters.Length == 0 ? null : new[] { argument ?? (parameters[0].ParameterType.IsValueType ? Activator.CreateInstance(parameters[0].ParameterType) : null) };
				return m.Invoke(target, args);
			}
			catch(TargetInvocationException e)
			{
				EngineHost.Exceptions.Add(e.InnerException);
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void CallLifecycle(Component c, string name)
		{
			MethodInfo m = Find(c.GetType(), name, false);
			if(m == null)
				return;
			object result = Call(c, m, null);
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour mb = c as MonoBehaviour;
			if(routine != null && mb != null)
				Coroutines.Start(mb, routine, null);
		}

		internal static bool SendToObject(GameObject go, string name, object value)
		{
			if(!go.activeInHierarchy)
				return false;
			bool received = false;
			foreach(Component c in go.components.ToArray())
			{
				if(c.destroyed)
					continue;
				MethodInfo m = Find(c.GetType(), name, true);
				if(m == null)
					continue;
				received = true;
				Call(c, m, value);
			}
			return received;
		}
	}

	/// <summary>The running coroutines and pending Invokes.</summary>
	static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();

		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time, repeat;
		}

		internal static void Clear()
		{
			running.Clear();
			invokes.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if(routine == null)
				return null;
			if(!owner || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "null") + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			running.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			while(!co.done)
			{
				bool moved;
				try
				{
					moved = co.routine.MoveNext();
				}
				catch(Exception e)
				{
					EngineHost.Exceptions.Add(e);
					Debug.LogException(e);
					moved = false;
				}
				if(co.done)
					return;
				if(!moved)
				{
					Finish(co);
					return;
				}
				object current = co.routine.Current;
				co.startedFrame = Time.frameCount;
				co.resumeAt = 0f;
				WaitForSeconds wait = current as WaitForSeconds;
				IEnumerator nested = current as IEnumerator;
				Coroutine child = current as Coroutine;
				AsyncOperation operation = current as AsyncOperation;
				if(wait != null)
					co.resumeAt = Time.time + wait.seconds;
				else if(current is WaitForEndOfFrame)
					co.endOfFrame = true;
				else if(nested != null || child != null)
				{
					if(nested != null)
						child = Start(co.owner, nested, null);
					if(child == null || child.done)
						continue;
					co.child = child;
					child.waiters.Add(co);
				}
				else if(operation != null)
				{
					if(operation.isDone)
						continue;
					co.operation = operation;
				}
				// Any other yielded value, WaitForFixedUpdate included, resumes in the next
				// frame's coroutine phase after Update here, whereas Unity resumes a
				// WaitForFixedUpdate after the next physics step.
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			running.Remove(co);
			foreach(Coroutine waiter in co.waiters.ToArray())
			{
				if(waiter.done || waiter.child != co)
					continue;
				waiter.child = null;
				Step(waiter);
			}
			co.waiters.Clear();
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach(Coroutine co in running.ToArray())
			{
				if(co.owner == (object)owner && match(co))
				{
					co.done = true;
					running.Remove(co);
				}
			}
		}

		internal static void RunFramePhase()
		{
			foreach(Coroutine co in running.ToArray())
			{
				if(co.done || co.endOfFrame || co.child != null)
					continue;
				if(co.operation != null)
				{
					if(!co.operation.isDone)
						continue;
					co.operation = null;
				}
				else if(co.startedFrame >= Time.frameCount || Time.time < co.resumeAt)
					continue;
				Step(co);
			}
			foreach(Invocation inv in invokes.ToArray())
			{
				if(Time.time < inv.time || !invokes.Contains(inv))
					continue;
				if(!inv.owner)
				{
					invokes.Remove(inv);
					continue;
				}
				if(inv.repeat > 0f)
					inv.time += inv.repeat;
				else
					invokes.Remove(inv);
				Messages.Invoke(inv.owner, inv.method, null, false);
			}
		}

		internal static void RunEndOfFrame()
		{
			foreach(Coroutine co in running.ToArray())
			{
				if(co.done || !co.endOfFrame)
					continue;
				co.endOfFrame = false;
				Step(co);
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
		}
	}
}

// Stand-in for the Unity engine: legacy Animation playback, clips with curves bound to component fields, animation events, Animator (only what the game's scripts call).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public sealed class AnimationEvent
	{
		public string functionName = "";
		public float time;
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
	}

	public sealed class AnimationClip : Object
	{
		sealed class Binding
		{
			public string path;
			public Type type;
			public string property;
			public AnimationCurve curve;
		}

		readonly List<Binding> bindings = new List<Binding>();
		readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

		public float frameRate { get; set; } = 60f;
		public bool legacy { get; set; }
		public WrapMode wrapMode { get; set; }

		/// <summary>The time of the last key of the longest curve; 0 for a clip without curves.</summary>
		public float length
		{
			get
			{
				float result = 0f;
				foreach(Binding b in bindings)
				{
					if(b.curve.length > 0)
						result = Math.Max(result, b.curve.keys[b.curve.length - 1].time);
				}
				return result;
			}
		}

		/// <summary>The events, by time.</summary>
		public AnimationEvent[] events
		{
			get { return eventList.OrderBy(e => e.time).ToArray(); }
			set
			{
				eventList.Clear();
				if(value != null)
					eventList.AddRange(value);
			}
		}

		public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }

		/// <summary>
		/// Binds a float field or property (any access; "a.b" reaches into a struct member) of the component of the given
		/// type on the object at relativePath ("" = the animated object). A null curve removes the binding.
		/// </summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			relativePath = relativePath ?? "";
			bindings.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
			if(curve != null)
				bindings.Add(new Binding { path = relativePath, type = type, property = propertyName, curve = curve });
		}

		/// <summary>Writes every bound curve's value at the given time to its target under go.</summary>
		public void SampleAnimation(GameObject go, float time)
		{
			foreach(Binding b in bindings.ToArray())
			{
				Transform target = b.path.Length == 0 ? go.transform : go.transform.Find(b.path);
				Component component = target == null ? null : target.GetComponent(b.type);
				if(component != null)
					SetMember(component, b.property, b.curve.Evaluate(time));
			}
		}

		static void SetMember(object target, string path, float value)
		{
			int dot = path.IndexOf('.');
			MemberInfo member = FindMember(target.GetType(), dot < 0 ? path : path.Substring(0, dot));
			if(member == null)
				return;
			FieldInfo field = member as FieldInfo;
			PropertyInfo property = member as PropertyInfo;
			if(dot >= 0)
			{
				// A boxed struct is changed in place and written back.
				object inner = field != null ? field.GetValue(target) : property.CanRead ? property.GetValue(target) : null;
				if(inner == null)
					return;
				SetMember(inner, path.Substring(dot + 1), value);
				if(field != null)
					field.SetValue(target, inner);
				else if(property.CanWrite)
					property.SetValue(target, inner);
				return;
			}
			Type type = field != null ? field.FieldType : property.PropertyType;
			object boxed;
			if(type == typeof(float))
				boxed = value;
			else if(type == typeof(double))
				boxed = (double)value;
			else if(type == typeof(int))
				boxed = (int)Math.Round(value);
			else if(type == typeof(bool))
				boxed = value != 0f;
			else
				return;
			if(field != null)
				field.SetValue(target, boxed);
			else if(property.CanWrite)
				property.SetValue(target, boxed);
		}

		/// <summary>A field or property by name in the type or its bases; Unity's "m_Name" form also finds "name".</summary>
		static MemberInfo FindMember(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for(Type t = type; t != null; t = t.BaseType)
			{
				MemberInfo m = (MemberInfo)t.GetField(name, flags) ?? t.GetProperty(name, flags);
				if(m != null)
					return m;
			}
			if(name.StartsWith("m_") && name.Length > 2)
				return FindMember(type, char.ToLowerInvariant(name[2]) + name.Substring(3));
			return null;
		}
	}

	public sealed class AnimationState
	{
		internal const WrapMode LoopMode = (WrapMode)2;
		internal const WrapMode ClampForeverMode = (WrapMode)8;

		float stateTime;
		bool isEnabled;
		/// <summary>The time last evaluated, and whether events exactly at it are still due (a fresh start).</summary>
		float lastTime;
		bool fresh;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; private set; }
		public float length { get { return clip.length; } }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public WrapMode wrapMode { get; set; }
		public float time { get { return stateTime; } set { stateTime = value; } }

		public float normalizedTime
		{
			get { float len = length; return len == 0f ? 0f : stateTime / len; }
			set { stateTime = value * length; }
		}

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if(value && !isEnabled)
					Restart();
				isEnabled = value;
			}
		}

		/// <summary>Playback goes on from the current time, with events at that very time due.</summary>
		internal void Restart()
		{
			lastTime = stateTime;
			fresh = true;
		}

		internal void Halt()
		{
			isEnabled = false;
			stateTime = 0f;
		}

		/// <summary>
		/// Moves the time by dt * speed from where it is (the caller may have set it), collects the events passed
		/// since the last evaluation, stops a non-looping state at its end and returns the time to show.
		/// </summary>
		internal float Advance(float dt, WrapMode mode, List<AnimationEvent> fired)
		{
			float len = length;
			float from = lastTime, to = stateTime + dt * speed;
			bool inclusive = fresh;
			float direction = speed != 0f ? Math.Sign(speed) : Math.Sign(to - from);
			if((to - from) * direction < 0f)
			{
				// Time set back against the play direction is a restart there, not a pass over the events between.
				from = stateTime;
				inclusive = true;
			}

			float shown;
			if(mode == LoopMode && len > 0f)
			{
				for(int guard = 0; to > len && guard < 1000; guard++)
				{
					Collect(from, len, inclusive, fired);
					from = 0f;
					inclusive = true;
					to -= len;
				}
				for(int guard = 0; to < 0f && guard < 1000; guard++)
				{
					Collect(from, 0f, inclusive, fired);
					from = len;
					inclusive = true;
					to += len;
				}
				Collect(from, to, inclusive, fired);
				stateTime = shown = to - (float)Math.Floor(to / len) * len;
			}
			else
			{
				shown = Math.Max(0f, Math.Min(len, to));
				Collect(from, shown, inclusive, fired);
				bool ended = direction >= 0f ? to >= len : to <= 0f;
				if(ended && mode != ClampForeverMode)
					Halt();
				else
					stateTime = shown;
			}
			lastTime = stateTime;
			fresh = false;
			return shown;
		}

		void Collect(float from, float to, bool inclusive, List<AnimationEvent> fired)
		{
			AnimationEvent[] events = clip.events;
			if(to < from)
				Array.Reverse(events);
			foreach(AnimationEvent e in events)
			{
				float t = e.time;
				bool passed = to >= from
					? (t > from || (inclusive && t == from)) && t <= to
					: (t < from || (inclusive && t == from)) && t >= to;
				if(passed)
					fired.Add(e);
			}
		}
	}

	/// <summary>
	/// Legacy animation on one layer. Each frame the enabled states advance by Time.deltaTime * speed, their clips are
	/// applied to this object at their time, and then the events passed are sent to this object.
	/// </summary>
	public class Animation : Behaviour, IEnumerable
	{
		[SerializeField] AnimationClip m_Animation;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[SerializeField] List<string> m_ClipNames = new List<string>();
		[SerializeField] bool m_PlayAutomatically = true;
		[SerializeField] WrapMode m_WrapMode;

		List<AnimationState> states;

		/// <summary>The default clip; it can be played by its name without AddClip.</summary>
		public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }
		public bool playAutomatically { get { return m_PlayAutomatically; } set { m_PlayAutomatically = value; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

		public bool isPlaying { get { return States().Any(s => s.enabled); } }

		public AnimationState this[string name] { get { return States().FirstOrDefault(s => s.name == name); } }

		/// <summary>The states, kept in step with the clip list and the default clip.</summary>
		List<AnimationState> States()
		{
			if(states == null)
				states = new List<AnimationState>();
			states.RemoveAll(s => !Listed(s.name, s.clip));
			for(int i = 0; i < m_Clips.Count; i++)
			{
				if(m_Clips[i] != null && !states.Any(s => s.name == m_ClipNames[i]))
					states.Add(new AnimationState(m_Clips[i], m_ClipNames[i]));
			}
			if(m_Animation != null && !states.Any(s => s.name == m_Animation.name))
				states.Add(new AnimationState(m_Animation, m_Animation.name));
			return states;
		}

		bool Listed(string name, AnimationClip clip)
		{
			if(clip == null)
				return false;
			if(m_Animation == clip && m_Animation.name == name)
				return true;
			for(int i = 0; i < m_Clips.Count; i++)
			{
				if(m_Clips[i] == clip && m_ClipNames[i] == name)
					return true;
			}
			return false;
		}

		public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }

		public int GetClipCount() { return States().Count; }

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			m_Clips.Add(clip);
			m_ClipNames.Add(newName);
		}

		public void RemoveClip(AnimationClip clip)
		{
			for(int i = m_Clips.Count - 1; i >= 0; i--)
			{
				if(m_Clips[i] == clip)
				{
					m_Clips.RemoveAt(i);
					m_ClipNames.RemoveAt(i);
				}
			}
		}

		public void RemoveClip(string clipName)
		{
			int i = m_ClipNames.IndexOf(clipName);
			if(i >= 0)
			{
				m_Clips.RemoveAt(i);
				m_ClipNames.RemoveAt(i);
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		public bool Play() { return m_Animation != null && Play(m_Animation.name); }

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		/// <summary>Stops the other states and plays this one from its start, or on from its time when it is already playing.</summary>
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if(state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach(AnimationState other in States())
			{
				if(other != state)
					other.Halt();
			}
			if(!state.enabled)
			{
				state.time = state.speed < 0f ? state.length : 0f;
				state.enabled = true;
			}
			state.weight = 1f;
			return true;
		}

		public void Stop()
		{
			foreach(AnimationState state in States())
				state.Halt();
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if(state != null)
				state.Halt();
		}

		public void Rewind()
		{
			foreach(AnimationState state in States())
			{
				state.time = 0f;
				state.Restart();
			}
		}

		void OnEnable()
		{
			if(m_PlayAutomatically && m_Animation != null)
				Play();
		}

		void Update()
		{
			var fired = new List<AnimationEvent>();
			foreach(AnimationState state in States().ToArray())
			{
				if(!state.enabled)
					continue;
				WrapMode mode = state.wrapMode != WrapMode.Default ? state.wrapMode : m_WrapMode;
				float shown = state.Advance(Time.deltaTime, mode, fired);
				if(state.weight > 0f)
					state.clip.SampleAnimation(gameObject, shown);
			}
			foreach(AnimationEvent e in fired)
			{
				if(this == null || !gameObject.activeInHierarchy)
					return;
				if(string.IsNullOrEmpty(e.functionName))
					continue;
				if(string.IsNullOrEmpty(e.stringParameter))
					gameObject.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
				else
					gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;
	}
}

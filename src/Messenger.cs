using System;
using System.Collections.Generic;

/// <summary>
/// String-keyed event bus. The keys are enum names passed through ToString(). Every listener of an
/// event has the same signature, and a broadcast reaches them in the order they were added. A
/// broadcast that nobody listens to does nothing.
/// </summary>
public static class Messenger
{
	private static readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();
	private static readonly HashSet<string> _permanents = new HashSet<string>();

	public static void AddListener(string eventType, Action handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T>(string eventType, Action<T> handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T, U>(string eventType, Action<T, U> handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T, U, V>(string eventType, Action<T, U, V> handler)
	{
		Add(eventType, handler);
	}

	public static void RemoveListener(string eventType, Action handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T>(string eventType, Action<T> handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T, U>(string eventType, Action<T, U> handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T, U, V>(string eventType, Action<T, U, V> handler)
	{
		Remove(eventType, handler);
	}

	public static void Broadcast(string eventType)
	{
		Action handler = Get<Action>(eventType);
		if (handler != null)
			handler();
	}

	public static void Broadcast<T>(string eventType, T arg1)
	{
		Action<T> handler = Get<Action<T>>(eventType);
		if (handler != null)
			handler(arg1);
	}

	public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
	{
		Action<T, U> handler = Get<Action<T, U>>(eventType);
		if (handler != null)
			handler(arg1, arg2);
	}

	public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
	{
		Action<T, U, V> handler = Get<Action<T, U, V>>(eventType);
		if (handler != null)
			handler(arg1, arg2, arg3);
	}

	/// <summary>
	/// True while the event has at least one listener.
	/// </summary>
	public static bool ContainsEvent(string eventType)
	{
		return _events.ContainsKey(eventType);
	}

	public static bool ContainsHandler(string eventType, Action handler)
	{
		Delegate current;
		if (!_events.TryGetValue(eventType, out current))
			return false;
		return Array.IndexOf(current.GetInvocationList(), handler) >= 0;
	}

	/// <summary>
	/// The listeners of a permanent event survive Cleanup, including those added later.
	/// </summary>
	public static void MarkAsPermanent(string eventType)
	{
		_permanents.Add(eventType);
	}

	/// <summary>
	/// Drops the listeners of every event that is not marked permanent. Runs at the end of each
	/// scene.
	/// </summary>
	public static void Cleanup()
	{
		List<string> dropped = new List<string>();
		foreach (string eventType in _events.Keys)
		{
			if (!_permanents.Contains(eventType))
				dropped.Add(eventType);
		}
		foreach (string eventType in dropped)
			_events.Remove(eventType);
	}

	/// <summary>
	/// Drops the listeners of the permanent events and forgets the marks.
	/// </summary>
	public static void CleanupPermanents()
	{
		foreach (string eventType in _permanents)
			_events.Remove(eventType);
		_permanents.Clear();
	}

	private static void Add(string eventType, Delegate handler)
	{
		Delegate current;
		if (_events.TryGetValue(eventType, out current) && current.GetType() != handler.GetType())
		{
			throw new InvalidOperationException(string.Format("Listener {0} for event {1} does not match its listeners of type {2}.",
				handler.GetType(), eventType, current.GetType()));
		}
		_events[eventType] = Delegate.Combine(current, handler);
	}

	private static void Remove(string eventType, Delegate handler)
	{
		Delegate current;
		if (!_events.TryGetValue(eventType, out current) || current.GetType() != handler.GetType())
			return;
		current = Delegate.Remove(current, handler);
		if (current == null)
			_events.Remove(eventType);
		else
			_events[eventType] = current;
	}

	private static D Get<D>(string eventType) where D : class
	{
		Delegate current;
		if (!_events.TryGetValue(eventType, out current))
			return null;
		D handler = current as D;
		if (handler == null)
		{
			throw new InvalidOperationException(string.Format("Broadcast of {0} as {1} does not match its listeners of type {2}.",
				eventType, typeof(D), current.GetType()));
		}
		return handler;
	}
}

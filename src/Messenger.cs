/*
 * Global event bus keyed by name. Each name holds one multicast delegate, which Add combines into
 * and Remove takes out of. Dispatch looks the delegate up as the Action type that matches its
 * arguments and invokes it. When nothing is registered, or the stored delegate has another
 * signature, the as cast gives null and the dispatch is silently dropped. A listener has to be
 * removed with the same delegate it was added with.
 */
using System;
using System.Collections.Generic;

public static class Messenger
{
	private static readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

	private static void Add(string eventName, Delegate handler)
	{
		Delegate old;
		_events.TryGetValue(eventName, out old);
		// Delegate.Combine with a null old returns the handler alone, so the first listener needs
		// no special case.
		_events[eventName] = Delegate.Combine(old, handler);
	}

	private static void Remove(string eventName, Delegate handler)
	{
		Delegate old;
		if (_events.TryGetValue(eventName, out old))
			_events[eventName] = Delegate.Remove(old, handler);
	}

	private static T Get<T>(string eventName) where T : Delegate
	{
		Delegate handler;
		_events.TryGetValue(eventName, out handler);
		// Listeners with a different signature under the same name make this null.
		return handler as T;
	}

	public static void AddListener<T>(string eventName, Action<T> handler) { Add(eventName, handler); }
	public static void AddListener<T1, T2>(string eventName, Action<T1, T2> handler) { Add(eventName, handler); }
	public static void AddListener<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler) { Add(eventName, handler); }

	public static void RemoveListener<T>(string eventName, Action<T> handler) { Remove(eventName, handler); }
	public static void RemoveListener<T1, T2>(string eventName, Action<T1, T2> handler) { Remove(eventName, handler); }
	public static void RemoveListener<T1, T2, T3>(string eventName, Action<T1, T2, T3> handler) { Remove(eventName, handler); }

	/// <summary>
	/// With a float listener, DispatchEvent("x", 1) infers Action&lt;int&gt;, finds no match and
	/// does nothing; passing 1f reaches it.
	/// </summary>
	public static void DispatchEvent<T>(string eventName, T arg) { Get<Action<T>>(eventName)?.Invoke(arg); }
	public static void DispatchEvent<T1, T2>(string eventName, T1 arg1, T2 arg2) { Get<Action<T1, T2>>(eventName)?.Invoke(arg1, arg2); }
	public static void DispatchEvent<T1, T2, T3>(string eventName, T1 arg1, T2 arg2, T3 arg3) { Get<Action<T1, T2, T3>>(eventName)?.Invoke(arg1, arg2, arg3); }
}

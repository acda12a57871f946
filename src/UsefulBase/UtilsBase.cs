using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UsefulBase
{
	public static class UtilsBase
	{
		/// <summary>
		/// Starts routine on owner and keeps its handle in the caller's field.
		/// </summary>
		public static Coroutine StartCoroutine(this MonoBehaviour owner, ref Coroutine handle, IEnumerator routine)
		{
			handle = owner.StartCoroutine(routine);
			return handle;
		}

		/// <summary>
		/// Stops the coroutine in the caller's field, if any, and clears the field.
		/// </summary>
		public static void StopCoroutine(this MonoBehaviour owner, ref Coroutine handle)
		{
			if (handle != null)
				owner.StopCoroutine(handle);
			handle = null;
		}

		/// <summary>
		/// Adds the components of type T on go, and on its children (inactive ones too) when
		/// includeChildren is set, to result.
		/// </summary>
		public static void GetComponents<T>(GameObject go, List<T> result, bool includeChildren)
		{
			result.AddRange(includeChildren ? go.GetComponentsInChildren<T>(true) : go.GetComponents<T>());
		}
	}
}

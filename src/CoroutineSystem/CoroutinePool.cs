using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CoroutineSystem
{
	/// <summary>
	/// Runs coroutines on one owner so that they can be stopped together.
	/// </summary>
	public class CoroutinePool
	{
		private MonoBehaviour _owner;
		private readonly List<Coroutine> _coroutines = new List<Coroutine>();

		public CoroutinePool(MonoBehaviour owner)
		{
			_owner = owner;
		}

		public void Run(IEnumerator routine)
		{
			_coroutines.Add(_owner.StartCoroutine(routine));
		}

		/// <summary>
		/// Stops every coroutine the pool started.
		/// </summary>
		public void Stop()
		{
			foreach (Coroutine coroutine in _coroutines)
			{
				if (coroutine != null)
					_owner.StopCoroutine(coroutine);
			}
			_coroutines.Clear();
		}

		/// <summary>
		/// Stops the coroutines and lets the owner go.
		/// </summary>
		public void Cleanup()
		{
			Stop();
			_owner = null;
		}
	}
}

using System;
using System.IO;
using UnityEngine;

namespace UsefulBase
{
	/// <summary>
	/// Loads files under Application.streamingAssetsPath. The files are read directly, so LoadBytes
	/// delivers them before it returns: Localization sets the language again in the same frame as
	/// the first load, which it refuses while a load is running.
	/// </summary>
	public class StreamingAssetsLoader
	{
		/// <summary>
		/// Called once for every file LoadBytes reads, with its bytes.
		/// </summary>
		public Action<byte[]> onComplete;

		/// <summary>
		/// host is the component the loads are for. Direct reads need no coroutine on it, so
		/// nothing is kept.
		/// </summary>
		public void Init(MonoBehaviour host)
		{
		}

		public void LoadBytes(string path)
		{
			byte[] bytes = GetBytes(path);
			if (onComplete != null)
				onComplete(bytes);
		}

		public static byte[] GetBytes(string path)
		{
			return File.ReadAllBytes(path);
		}
	}
}

// Stand-in for the Unity engine: Resources (registered objects, text files under <dataPath>/Resources), TextAsset, AsyncOperation.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Here the returned operation is already done (isDone true, progress 1), whereas Unity unloads
	/// in the background and completes the operation later.
	/// </summary>
	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
		public override string ToString() { return content; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;

		internal void Complete()
		{
			progress = 1f;
			isDone = true;
		}
	}

	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".xml", ".json", ".csv", ".bytes", ".html", ".htm", ".yaml" };

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		/// <summary>An object registered under the path (a component of that type on a registered GameObject), else a text file as a TextAsset, else null.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = EngineHost.GetResource(path);
			if(asset != null)
			{
				GameObject go = asset as GameObject;
				if(go != null && typeof(Component).IsAssignableFrom(systemTypeInstance))
					return go.GetComponent(systemTypeInstance);
				return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
			}
			if(!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || string.IsNullOrEmpty(path))
				return null;
			foreach(string extension in textExtensions)
			{
				string file = Path.Combine(Application.dataPath, "Resources", path + extension);
				if(File.Exists(file))
					return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var operation = new AsyncOperation();
			operation.Complete();
			return operation;
		}
	}
}

// Stand-in for the Unity engine: LayerMask layer names (only what the game's scripts call).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		/// Built-in layers plus the project's "GUI" and "Focused".
		private static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
			{ "GUI", 8 }, { "Focused", 9 }
		};

		/// -1 for an unknown name.
		public static int NameToLayer(string layerName)
		{
			int layer;
			return layerName != null && _layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}
}

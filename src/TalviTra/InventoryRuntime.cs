using System.Collections.Generic;

namespace TalviTra {
	/// <summary>
	/// The quest items picked up in the current scene. The items are the shared inventory data
	/// objects, not copies.
	/// </summary>
	public static class InventoryRuntime
	{
		private static List<Item> _items = new List<Item>();

		public static void AddItem(Item item) {
			if (!_items.Contains(item))
				_items.Add(item);
		}

		public static Item[] GetItems() {
			return _items.ToArray();
		}

		/// <summary>
		/// Returns the collected items and empties the list.
		/// </summary>
		public static Item[] GetAndClear() {
			Item[] result = _items.ToArray();
			_items.Clear();
			return result;
		}

		public static void Clear() {
			_items.Clear();
		}
	}
}

using System.Collections.Generic;

namespace TalviTra {
	/// <summary>
	/// The quest items picked up in the current scene. Entries are copies of the inventory data
	/// items, so counting pick-ups does not change the data.
	/// </summary>
	public static class InventoryRuntime
	{
		private static List<Item> _items = new List<Item>();

		/// <summary>
		/// One pick-up: the entry with the item's label, created on the first one, counts it.
		/// </summary>
		public static void AddItem(Item item) {
			foreach (Item held in _items) {
				if (held.label == item.label) {
					held.count++;
					return;
				}
			}
			Item added = new Item(item);
			added.count++;
			_items.Add(added);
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

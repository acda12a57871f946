using UnityEngine;
using System.Collections.Generic;
using TalviTra;

namespace TalviTra {
	[System.Serializable]
	public class Item
	{
		#region PUBLIC PARAMETERS
		public string label;		// Item identifier in string format
		public int id;              // As this is not stored, it is just an index for quick runtime access
		public int count;			// Default item count when starting the minigame
		public string groupName;
		public string spriteName;	// Sprite name
		public string shadowName;	// Sprite name for the item associated shadow. Set to be null for no shadow
		public Vector3 shadowPosition; // Position for the shadow sprite
		#endregion
		
		public Item() {
			label = string.Empty;
			id = -1;
			count = 0;
			groupName = string.Empty;
			spriteName = string.Empty;
			shadowName = string.Empty;
			shadowPosition = Vector3.zero;
		}

		public Item(string label, int id, string spriteName, string shadowName, Vector3 shadowPosition) {
			this.label = label;
			this.id = id;
			count = 0;
			groupName = string.Empty;
			this.spriteName = spriteName;
			this.shadowName = shadowName;
			this.shadowPosition = shadowPosition;
		}

		/// <summary>
		/// Copies every field except groupName, so the copy starts ungrouped even when the source
		/// item belongs to a group.
		/// </summary>
		public Item(Item item) {
			label = item.label;
			id = item.id;
			count = item.count;
			groupName = string.Empty;
			spriteName = item.spriteName;
			shadowName = item.shadowName;
			shadowPosition = item.shadowPosition;
		}

		public void Group(string groupName) { 
			this.groupName = groupName;
		}

		public void Ungroup() {
			groupName = string.Empty;
		}

		public bool HasGroup() {
			return !string.IsNullOrEmpty(groupName);
		}
	}

	[System.Serializable]
	public class ItemGroup {
		#region PRIVATE PARAMETERS
		[SerializeField] private string _name = "";    // Group identifier
		[SerializeField] private Item[] _items;			// Items list to be displayed in the inventory
		#endregion

		#region PUBLIC GETTERS
		public string name { get { return _name; } }
		#endregion

		#region CONSTRUCTOR
		public ItemGroup() {
			_name = "Default";
			// Starting from an empty array rather than null lets the lookups and AddItem loop over
			// _items without a null check.
			_items = new Item[0];	// Will never be null, always a valid list
		}

		public ItemGroup(string name) {
			_name = name;
			_items = new Item[0];	// Will never be null, always a valid list
		}
		#endregion
		
		#region QUERY METHODS
		public Item[] GetItems() { 
			return _items; 
		}

		public Item GetItem(string label) {
			for(int i = 0; i < _items.Length; i++) {
				if(_items[i].label == label) return _items[i];
			}
			return null;
		}

		public bool Contains(string label) {
			for(int i = 0; i < _items.Length; i++) {
				if(_items[i].label == label) return true;
			}
			return false;
		}
		#endregion

		#region PUBLIC METHODS
		/// <summary>
		/// Labels are unique within a group. If the label already exists, the existing item is
		/// returned unchanged and the new sprite and shadow arguments are ignored.
		/// </summary>
		public Item AddItem(string label, string spriteName, string shadowName, Vector3 shadowPosition) {
			// Check that the item doesn't already exist
			Item item = GetItem(label);
			if(item != null) return item;

			// Add new item!
			item = new Item(label, _items.Length, spriteName, shadowName, shadowPosition);
			item.Group(_name);
			List<Item> list = new List<Item>(_items);
			list.Add(item);
			_items = list.ToArray();
			return _items[_items.Length - 1];
		}

		/// <summary>
		/// Only the first item with a matching label is removed. An unknown label leaves the array
		/// as it was.
		/// </summary>
		public void RemoveItem(string label) {
			List<Item> list = new List<Item>(_items);
			for(int i = 0; i < list.Count; i++) {
				if(list[i].label == label) {
					// The removed item is ungrouped because callers may still hold a reference to
					// it after it leaves the array.
					list[i].Ungroup();
					list.RemoveAt(i);
					break;
				}
			}
			_items = list.ToArray();
		}

		/// <summary>
		/// Here the id is treated as the current array index, not matched against Item.id. An
		/// out-of-range value does nothing.
		/// </summary>
		public void RemoveItem(int id) {
			if(id < 0 || id >= _items.Length) return;
			List<Item> list = new List<Item>(_items);
			list[id].Ungroup();
			list.RemoveAt(id);
			_items = list.ToArray();
		}
		#endregion
	}

	public class InventoryData : MonoBehaviour {
		#region PRIVATE PARAMETERS
		/// <summary>
		/// If the serialized array is null, GetGroup and AddGroup throw, because both read
		/// _itemGroups before any null check.
		/// </summary>
		[SerializeField] private ItemGroup[] _itemGroups = null;	// Not to be used directly. Call any of the methods provided instead
		#endregion

		#region QUERY METHODS
		public ItemGroup GetGroup(string groupName) {
			for(int i = 0; i < _itemGroups.Length; i++) {
				if(_itemGroups[i].name == groupName) return _itemGroups[i];
			}
			return null;
		}

		public Item[] GetItems(string groupName) {
			ItemGroup group = GetGroup(groupName);
			if(group == null) return null;
			return group.GetItems();
		}

		public Item GetItem(string groupName, string label) {
			ItemGroup group = GetGroup(groupName);
			if(group == null) return null;
			return group.GetItem(label);
		}

		public bool Contains(string groupName, string label) {
			ItemGroup group = GetGroup(groupName);
			if(group == null) return false;
			return group.Contains(label);
		}
		#endregion

		#region PUBLIC METHODS
		/// <summary>
		/// Group names are unique. Asking for an existing name returns that group, so this also
		/// serves as get-or-create.
		/// </summary>
		public ItemGroup AddGroup(string groupName) {
			// Check that the group doesn't already exist
			ItemGroup group = GetGroup(groupName);
			if(group != null) return group;		// The group already exists, do nothing!

			// Add new group!
			group = new ItemGroup(groupName);
			List<ItemGroup> list = new List<ItemGroup>(_itemGroups);
			list.Add(group);
			_itemGroups = list.ToArray();
			return _itemGroups[_itemGroups.Length - 1];
		}

		/// <summary>
		/// Creates the group on demand, so adding an item to an unknown group name never fails.
		/// </summary>
		public Item AddItem(string groupName, string label, string spriteName, string shadowName, Vector3 shadowPosition) {
			// Add group if it doesn't already exist
			ItemGroup group = AddGroup(groupName);
			return group.AddItem(label, spriteName, shadowName, shadowPosition);
		}

		public void RemoveItem(string groupName, string label) {
			ItemGroup group = GetGroup(groupName);
			if(group == null) return;
			group.RemoveItem(label);
		}

		public void RemoveItem(string groupName, int id) {
			ItemGroup group = GetGroup(groupName);
			if(group == null) return;
			group.RemoveItem(id);
		}
		#endregion
	}
}

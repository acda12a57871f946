/*
 * Links one food item's scene object and numeric type to the cell and the order that currently
 * hold it; both links are plain settable references.
 */
using UnityEngine;

namespace Game {
public class FastfoodEat {

	public GameObject obj;
	public int type;

	public string name;

	private FastfoodCell cell;
	private FastfoodOrder order;

	public FastfoodEat(GameObject obj, int type)
	{
		this.obj = obj;
		this.type = type;

		name = obj.name;
	}


	public FastfoodCell Cell {
		get {
			return cell;
		}

		set
		{
			cell = value;
		}
	}

	public FastfoodOrder Order {
		get {
			return order;
		}
		
		set {
			order = value;
		}
	}
}
}

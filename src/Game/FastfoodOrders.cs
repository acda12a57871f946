/*
 * Creates one order note from a prefab with a random note_1..note_3 background, opens it, and
 * closes notes on request.
 */
using UnityEngine;

namespace Game {
public class FastfoodOrders : UI_DataList {
	public FastfoodOrder prefab;

	public FastfoodOrder AddOrder() 
	{	
		int type = Random.Range(1, 4);
		// The shared prefab is recoloured before cloning, so each new note takes the style chosen
		// here.
		prefab.transform.FindChild("Back").gameObject.GetComponent<UISprite>().spriteName = "note_" + type;
		prefab.black.spriteName = "note_" + type;
		
		FastfoodOrder order = this.AddData<bool, FastfoodOrder>(new bool[] { true }, prefab)[0];
		
		OpenElement(order);

		return order;
	}

	public void Remove(UI_Element el)
	{
		CloseElement(el);
	}
}
}

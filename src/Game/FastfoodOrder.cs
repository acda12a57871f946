/*
 * Builds an on-screen order note with one food of each type 0, 1 and 2, taken from the scene's
 * empty eats, and links those eats back to itself. CrossOutText removes a served food by name and
 * returns the order only once it is empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game {
public class FastfoodOrder : UI_Element, IDataApplyable<bool> {

	public List<FastfoodEat> eats;
	public UI_FoodOrderCaption[] texts;

	public UISprite numbSprite;
	public UISprite black;

	public FastfoodClient client;

	public GameObject ok;
	public GameObject fail;

	public bool click = false;

	protected override void InitHandler() {
		eats = new List<FastfoodEat>();

		List<FastfoodEat> list = SceneManager.Instance<SceneManager_Fastfood>().GetEmptyEats();

		ok.SetActive(false);
		fail.SetActive(false);

		black.gameObject.SetAlpha(0);

		for(int i=0; i<3; i++)
		{
			int pick = 0;
			int tries = 0;
			// A random pick is tried up to 51 times for an eat of type i. If none is found, the
			// last pick is used whatever its type, and an empty list makes the indexing throw.
			do {
				
				pick = Random.Range(0, list.Count);
				tries++;

				if (tries > 50) { break; }
				
			} while(list[pick].type != i);

			eats.Add(list[pick]);

			eats[i].Order = this;
			// Removing the chosen eat keeps it from being picked again for another slot.
			list.RemoveAt(pick);
			
			texts[i].Data = eats[i].name;
		}
	}
	
	protected override void OpenHandler() {
		foreach(UI_FoodOrderCaption cap in texts)
		{
			cap.Open(0f);
		}
	}
	protected override void CloseHandler() {
		foreach(UI_FoodOrderCaption cap in texts)
		{
			cap.Close();
		}
	}

	public override float GetCloseTime() {
		return 1f;
	}

	protected override void SetActiveHandler(bool active) {

	}
	
	protected override void OnClickHandler() {
		click = true;
	}
	protected override void OnHoverHandler(bool isOver) {

	}

	public void SetClient(FastfoodClient client, int numb)
	{
		this.client = client;
		numbSprite.spriteName = numb.ToString();
	}

	public FastfoodOrder CrossOutText(string text)
	{
		int index = 0;
		foreach(FastfoodEat eat in eats)
		{
			if (eat.name == text)
			{
				eat.Order = null;
				break;
			}
			index++;
		}

		foreach(UI_FoodOrderCaption cap in texts)
		{
			if (cap.data == text)
			{
				// Every caption showing the same text receives OnClick, presumably to strike it
				// out visually.
				cap.SendMessage("OnClick");
			}
		}

		eats.RemoveAt(index);

		if (eats.Count > 0) { return null; }

		click = false;

		return this;
	}

	public bool Data {
		get {
			return true;
		}
		set {

		}
	}
}
}

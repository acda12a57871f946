/*
 * Creates one balloon at a grid cell, found by name from x then y, spawns the colour's prefab
 * there and parents it under the darts scene's balloon container.
 */
using UnityEngine;

namespace Game
{
public class DartsBalloon
{
	public GameObject obj;
	public DartsBalloonColor color;
	public bool visible;
	private GameObject cell;
	public DartsBalloon(int x, int y, DartsBalloonColor color)
	{
		this.color = color;
		visible = true;
		cell = GameObject.Find("Layers/Cells/Cell" + x + "" + y);
		GameObject prefab = Resources.Load<GameObject>("Balloon" + color);
		obj = Object.Instantiate(prefab) as GameObject;
		obj.transform.position = cell.transform.position;
		obj.name = "Ballon" + color;
		obj.transform.parent = SceneManager.Instance<SceneManager_BallonDarts>().ballonObj.transform;
	}
}
}

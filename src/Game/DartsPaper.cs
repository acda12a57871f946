/*
 * Creates one paper piece at the grid cell named from x then y, such as Cell12 for (1, 2), under
 * the paper container, keeping its coordinates so CheckPaper can match a cell.
 */
using UnityEngine;

namespace Game
{
public class DartsPaper
{
	public GameObject obj;
	public DartsPaperType type;
	public int x;
	public int y;
	private GameObject cell;
	public DartsPaper(int x, int y, DartsPaperType type)
	{
		this.type = type;
		this.x = x;
		this.y = y;
		cell = GameObject.Find("Layers/Cells/Cell" + x + "" + y);
		GameObject prefab = Resources.Load<GameObject>("Paper" + type);
		obj = Object.Instantiate(prefab) as GameObject;
		obj.transform.position = cell.transform.position;
		obj.name = "Paper" + type;
		obj.transform.parent = SceneManager.Instance<SceneManager_BallonDarts>().paperObj.transform;
	}
	public bool CheckPaper(int x, int y)
	{
		return (this.x == x && this.y == y);
	}
}
}

/*
 * Passes a click on a dish to the fastfood scene manager, which it looks up once on the first
 * click, and holds the dish's cell.
 */
using UnityEngine;
using Game;

public class FastfoodDish : MonoBehaviour {	
	SceneManager_Fastfood _sceneManager;
	FastfoodCell _cell;

	public void OnClick()
	{
		if (_sceneManager == null)
		{
			_sceneManager = SceneManager.Instance<SceneManager_Fastfood>();
		}

		_sceneManager.OnClickDish(this);
	}
	
	public FastfoodCell cell {
		get {
			return _cell;
		}
		
		set {
			_cell = value;
		}
	}
}

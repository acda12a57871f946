/*
 * A ship loaded from Resources as Ship1..Ship4 starts at the left or right edge of the sea, facing
 * its direction, and moves across each Update at a speed set by its type. About a third of ships
 * turn around once after a random delay, through the Rotate coroutine. Death stops movement, sinks
 * the ship and hands it to a callback. Movement pauses while the ship is dead or turning.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Game {

public class SeaFightShip {
	
	public GameObject obj;
	public int type;

	public int dir;

	private float speed;

	private bool death;
	private bool rotatePause;

	private bool rotate;
	private float rotateTime;

	public SeaFightShip(int type)
	{
		this.type = type;

		obj = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Ship" + type));

		// dir 1 starts at the left edge and moves right; dir 2 starts at the right edge, turned
		// 180 degrees, and moves left.
		dir = UnityEngine.Random.Range(1, 3);
		obj.transform.position = new Vector3(GameObject.Find("Layers/sea/" + (dir == 1 ? "Left" : "Right")).transform.position.x, obj.transform.position.y, 0);

		if (dir == 2) { obj.transform.localEulerAngles = Vector3.up * 180; }

		obj.transform.parent = GameObject.Find("Layers/sea").transform;

		// Higher types are slower. A type outside 1..4 leaves speed at 0, so the ship never moves.
		if (type == 1) { speed = 4; }
		if (type == 2) { speed = 3; }
		if (type == 3) { speed = 1.5f; }
		if (type == 4) { speed = 1f; }

		rotate = UnityEngine.Random.Range(0, 100) < 33;

		if (rotate)
		{
			// The turn happens after between 10/speed seconds and the full crossing time. For a
			// sea 20 units wide at speed 4, that is 2.5 to 5 seconds.
			rotateTime = UnityEngine.Random.Range(10/speed, (GameObject.Find("Layers/sea/Right").transform.position.x - GameObject.Find("Layers/sea/Left").transform.position.x)/speed); 
		}
	}

	public void Update()
	{
		if (death || rotatePause) { return; }

		float step = Time.deltaTime * speed * (dir == 1 ? 1 : -1);
		obj.transform.position += Vector3.right * step;

		if (rotate)
		{
			rotateTime -= Time.deltaTime;

			if (rotateTime <= 0)
			{
				SceneManager.Instance<SceneManager_SeaFight>().StartCoroutine(Rotate());
				// Clearing rotate means each ship turns at most once.
				rotate = false;
			}
		}
	}

	public IEnumerator Death(Action<SeaFightShip> deathShip) 
	{
		float down = 0;
		death = true;

		yield return new WaitForSeconds(1.5f);

		// After a 1.5 s pause, the ship sinks about one unit per second until it is 5 units down,
		// stopping early if the object is destroyed.
		while (down < 5)
		{
			if (obj == null) { break; }

			float step = Time.deltaTime;
			obj.transform.position += Vector3.down * step;

			down += step;

			yield return new WaitForSeconds(step);
		}

		if (obj != null)
		{
			// The callback fires only if the object still exists, so a ship destroyed elsewhere is
			// not reported.
			deathShip(this);	
		}
	}

	public IEnumerator Rotate() 
	{
		rotatePause = true;

		float speedRotate = 180;
		float angle = (dir == 1 ? 0 : 180);

		while (true)
		{
			if (obj == null) { break; }

			// At 180 degrees per second a half turn takes about one second, and dir flips at the
			// end so movement resumes the other way.
			angle += Time.deltaTime * speedRotate * (dir == 1 ? 1 : -1);

			obj.transform.localEulerAngles = new Vector3(0, angle, 0);
			
			if (dir == 1)
			{
				if (angle >= 180) { dir = 2; break; }
			}
			else
			{
				if (angle <= 0) { dir = 1; break ; }
			}

			yield return new WaitForSeconds(Time.deltaTime);
		}

		rotatePause = false;
	}
}
}
